namespace UUNI.Utilities
{
    /// <summary>
    /// Cryptography's Encrypt and Decrypt as extension methods on strings and byte arrays.
    /// </summary>
    public static class CryptographyExtensions
    {
        public static string Encrypt(this string plainText)
        {
            return Cryptography.Encrypt(plainText);
        }

        public static string Decrypt(this string cipherText)
        {
            return Cryptography.Decrypt(cipherText);
        }

        public static byte[] Encrypt(this byte[] data)
        {
            return Cryptography.Encrypt(data);
        }

        public static byte[] Decrypt(this byte[] data)
        {
            return Cryptography.Decrypt(data);
        }
    }
}
