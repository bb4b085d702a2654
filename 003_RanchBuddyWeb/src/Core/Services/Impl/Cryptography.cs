using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace RanchBuddy.Core.Services.Impl
{
    /// <summary>
    /// Encrypts the members' passwords with AES under a key made from the site's Salt, so that the
    /// password reminder can mail them in the open.
    /// </summary>
    public static class Cryptography
    {
        /// <summary>
        /// The text encrypted with a fresh IV, which leads the result (Base64).
        /// </summary>
        public static string Encrypt(string plainText, string salt)
        {
            using (Aes aes = Create(salt))
            using (MemoryStream result = new MemoryStream())
            {
                aes.GenerateIV();
                result.Write(aes.IV, 0, aes.IV.Length);
                using (CryptoStream stream = new CryptoStream(result, aes.CreateEncryptor(), CryptoStreamMode.Write))
                {
                    byte[] plain = Encoding.UTF8.GetBytes(plainText);
                    stream.Write(plain, 0, plain.Length);
                }
                return Convert.ToBase64String(result.ToArray());
            }
        }

        /// <summary>
        /// The text that Encrypt encrypted with the same salt.
        /// </summary>
        public static string Decrypt(string cipherText, string salt)
        {
            byte[] cipher = Convert.FromBase64String(cipherText);
            using (Aes aes = Create(salt))
            {
                byte[] iv = new byte[aes.BlockSize / 8];
                Array.Copy(cipher, iv, iv.Length);
                aes.IV = iv;
                using (ICryptoTransform decryptor = aes.CreateDecryptor())
                    return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(cipher, iv.Length, cipher.Length - iv.Length));
            }
        }

        private static Aes Create(string salt)
        {
            Aes aes = Aes.Create();
            using (SHA256 sha = SHA256.Create())
                aes.Key = sha.ComputeHash(Encoding.UTF8.GetBytes(salt));
            return aes;
        }
    }
}
