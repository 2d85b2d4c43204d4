// Stand-in for Unity's WWWForm (engine replaced by a plain .NET stand-in).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;

namespace UnityEngine
{
    public class WWWForm
    {
        private readonly List<string> _fieldNames = new List<string>();
        private readonly List<byte[]> _fieldValues = new List<byte[]>();
        private readonly List<string> _fileNames = new List<string>();
        private readonly List<string> _mimeTypes = new List<string>();
        private readonly string _boundary = "----form" + Guid.NewGuid().ToString("N");
        private bool _containsFiles;

        public Dictionary<string, string> headers
        {
            get
            {
                Dictionary<string, string> result = new Dictionary<string, string>();
                result["Content-Type"] = _containsFiles
                    ? "multipart/form-data; boundary=\"" + _boundary + "\""
                    : "application/x-www-form-urlencoded";
                return result;
            }
        }

        public byte[] data
        {
            get { return _containsFiles ? Multipart() : UrlEncoded(); }
        }

        public void AddField(string fieldName, string value)
        {
            AddField(fieldName, value, Encoding.UTF8);
        }

        public void AddField(string fieldName, string value, Encoding e)
        {
            _fieldNames.Add(fieldName);
            _fieldValues.Add(e.GetBytes(value ?? string.Empty));
            _fileNames.Add(null);
            _mimeTypes.Add("text/plain; charset=\"" + e.WebName + "\"");
        }

        public void AddField(string fieldName, int i)
        {
            AddField(fieldName, i.ToString(CultureInfo.InvariantCulture));
        }

        public void AddBinaryData(string fieldName, byte[] contents, string fileName = null, string mimeType = null)
        {
            _containsFiles = true;
            _fieldNames.Add(fieldName);
            _fieldValues.Add(contents);
            _fileNames.Add(fileName ?? fieldName + ".dat");
            _mimeTypes.Add(mimeType ?? "application/octet-stream");
        }

        private byte[] UrlEncoded()
        {
            StringBuilder text = new StringBuilder();
            for (int i = 0; i < _fieldNames.Count; i++)
            {
                if (i > 0)
                {
                    text.Append('&');
                }
                text.Append(WebUtility.UrlEncode(_fieldNames[i]));
                text.Append('=');
                // Values are decoded back from their stored bytes as UTF-8 before URL encoding, so
                // a field added with another encoding is re-encoded as UTF-8 here. Unity encodes
                // the stored bytes as they are.
                text.Append(WebUtility.UrlEncode(Encoding.UTF8.GetString(_fieldValues[i])));
            }
            return Encoding.UTF8.GetBytes(text.ToString());
        }

        private byte[] Multipart()
        {
            using (MemoryStream stream = new MemoryStream())
            {
                for (int i = 0; i < _fieldNames.Count; i++)
                {
                    StringBuilder head = new StringBuilder();
                    head.Append("--").Append(_boundary).Append("\r\n");
                    head.Append("Content-Type: ").Append(_mimeTypes[i]).Append("\r\n");
                    head.Append("Content-disposition: form-data; name=\"").Append(_fieldNames[i]).Append('"');
                    if (_fileNames[i] != null)
                    {
                        head.Append("; filename=\"").Append(_fileNames[i]).Append('"');
                    }
                    head.Append("\r\n\r\n");
                    byte[] headBytes = Encoding.UTF8.GetBytes(head.ToString());
                    stream.Write(headBytes, 0, headBytes.Length);
                    stream.Write(_fieldValues[i], 0, _fieldValues[i].Length);
                    stream.Write(new byte[] { 13, 10 }, 0, 2);
                }
                byte[] tail = Encoding.UTF8.GetBytes("--" + _boundary + "--\r\n");
                stream.Write(tail, 0, tail.Length);
                return stream.ToArray();
            }
        }
    }
}
