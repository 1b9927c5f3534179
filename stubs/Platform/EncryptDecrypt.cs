// Stand-in for the integration platform's plug-in base: the text encryption of the platform's utility
// library (namespace Obdalia.Pub.Utils). The plug-in uses Encrypt to hide passwords in logged requests.
// AES-256-CBC with a key derived in code and a random IV per call; the output is
// Base64 of IV followed by cipher text.

using System;
using System.Security.Cryptography;
using System.Text;

namespace Obdalia.Pub.Utils
{
    public static class EncryptDecrypt
    {
        private static readonly byte[] Key =
            SHA256.HashData(Encoding.UTF8.GetBytes("Obdalia.Pub.Utils.EncryptDecrypt stand-in key"));

        /// <summary>Encrypts text; null stays null.</summary>
        public static string Encrypt(string plainText)
        {
            if (plainText == null)
                return null;

            using (Aes aes = Aes.Create())
            {
                aes.Key = Key;
                aes.GenerateIV();
                byte[] plain = Encoding.UTF8.GetBytes(plainText);
                byte[] cipher = aes.EncryptCbc(plain, aes.IV);
                byte[] output = new byte[aes.IV.Length + cipher.Length];
                Buffer.BlockCopy(aes.IV, 0, output, 0, aes.IV.Length);
                Buffer.BlockCopy(cipher, 0, output, aes.IV.Length, cipher.Length);
                return Convert.ToBase64String(output);
            }
        }
    }
}
