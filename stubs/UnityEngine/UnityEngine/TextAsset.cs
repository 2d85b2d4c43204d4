// Stand-in for Unity's TextAsset (engine replaced by a plain .NET stand-in): the bytes of a data file.
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        private byte[] _bytes;

        /// <summary>Stand-in only: an empty text asset (placeholders).</summary>
        public TextAsset()
        {
            _bytes = new byte[0];
        }

        internal TextAsset(byte[] bytes)
        {
            _bytes = bytes ?? new byte[0];
        }

        public byte[] bytes
        {
            get { return (byte[])_bytes.Clone(); }
        }

        public string text
        {
            get
            {
                // Like Unity, a UTF-8 byte order mark is not part of the text.
                int start = _bytes.Length >= 3 && _bytes[0] == 0xEF && _bytes[1] == 0xBB && _bytes[2] == 0xBF ? 3 : 0;
                return Encoding.UTF8.GetString(_bytes, start, _bytes.Length - start);
            }
        }

        public override string ToString()
        {
            return text;
        }
    }
}
