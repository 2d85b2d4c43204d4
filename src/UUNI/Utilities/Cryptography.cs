using System;
using System.Security.Cryptography;
using System.Text;

namespace UUNI.Utilities
{
    /// <summary>
    /// The one reversible cipher of the game: AES-256-CBC with PKCS7 padding, its key and IV both
    /// derived from one key text (key = SHA-256 of it, IV = MD5 of it). Server traffic, encrypted
    /// prefs and cached files use it; strings travel as Base64 of the encrypted UTF-8 bytes.
    /// </summary>
    public static class Cryptography
    {
        private const string KeyText = "UUNI.Utilities.Cryptography/BarnStory";

        private static readonly byte[] _key = SHA256.HashData(Encoding.UTF8.GetBytes(KeyText));
        private static readonly byte[] _iv = System.Security.Cryptography.MD5.HashData(Encoding.UTF8.GetBytes(KeyText));

        public static string Encrypt(string plainText)
        {
            if (plainText == null)
            {
                throw new ArgumentNullException("plainText");
            }
            return Convert.ToBase64String(Encrypt(Encoding.UTF8.GetBytes(plainText)));
        }

        /// <summary>
        /// Reverses Encrypt(string). An empty text decrypts to an empty text; anything that is not
        /// Base64 of this cipher throws (FormatException or CryptographicException).
        /// </summary>
        public static string Decrypt(string cipherText)
        {
            if (cipherText == null)
            {
                throw new ArgumentNullException("cipherText");
            }
            if (cipherText.Length == 0)
            {
                return string.Empty;
            }
            return Encoding.UTF8.GetString(Decrypt(Convert.FromBase64String(cipherText)));
        }

        public static byte[] Encrypt(byte[] data)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }
            using (var aes = CreateAes())
            {
                return aes.EncryptCbc(data, _iv, PaddingMode.PKCS7);
            }
        }

        /// <summary>
        /// Reverses Encrypt(byte[]). No bytes decrypt to no bytes.
        /// </summary>
        public static byte[] Decrypt(byte[] data)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }
            if (data.Length == 0)
            {
                return new byte[0];
            }
            using (var aes = CreateAes())
            {
                return aes.DecryptCbc(data, _iv, PaddingMode.PKCS7);
            }
        }

        /// <summary>
        /// MD5 of the UTF-8 bytes of the text, as 32 lowercase hex digits.
        /// </summary>
        public static string Md5(string text)
        {
            if (text == null)
            {
                throw new ArgumentNullException("text");
            }
            byte[] hash = System.Security.Cryptography.MD5.HashData(Encoding.UTF8.GetBytes(text));
            return Convert.ToHexString(hash).ToLowerInvariant();
        }

        private static Aes CreateAes()
        {
            var aes = Aes.Create();
            aes.Key = _key;
            return aes;
        }
    }
}
