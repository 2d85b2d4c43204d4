using System;
using System.IO;
using System.Text;

namespace Assets.Farm.Scripts.Helper
{
    /// <summary>
    /// MD5 hashes as 32 lowercase hex digits.
    /// </summary>
    public static class MD5
    {
        public static string Compute(byte[] data)
        {
            return ToHex(System.Security.Cryptography.MD5.HashData(data));
        }

        /// <summary>
        /// The hash of the content of the file at the given path.
        /// </summary>
        public static string Compute(string filePath)
        {
            using (var stream = File.OpenRead(filePath))
            {
                return ToHex(System.Security.Cryptography.MD5.HashData(stream));
            }
        }

        /// <summary>
        /// The hash of the UTF-8 bytes of the text.
        /// </summary>
        public static string ComputeString(string text)
        {
            return Compute(Encoding.UTF8.GetBytes(text));
        }

        private static string ToHex(byte[] hash)
        {
            return Convert.ToHexString(hash).ToLowerInvariant();
        }
    }
}
