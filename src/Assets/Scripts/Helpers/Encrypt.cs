using System;
using System.Security.Cryptography;
using System.Text;

namespace Assets.Scripts.Helpers
{
    public static class Encrypt
    {
        /// <summary>
        /// Returns a 64-character lowercase hex string of the SHA-256 hash of the UTF-8 bytes of
        /// the text.
        /// </summary>
        public static string Encode(string text)
        {
            using var hashCryptoServiceProvider = new SHA256Managed();
            var hashByteArray = hashCryptoServiceProvider.ComputeHash(
                Encoding.UTF8.GetBytes(text),
                0, Encoding.UTF8.GetByteCount(text));
            var hashCodeString = string.Empty;

            // Build text hash code by traversing every byte of array
            foreach (var b in hashByteArray)
            {
                // Convert each byte to a two-digit lowercase hexadecimal string, e.g. 255 becomes ff
                hashCodeString += b.ToString("x2");
            }

            return hashCodeString;
        }
    }
}
