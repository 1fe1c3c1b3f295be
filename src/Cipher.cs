/*
 * Encrypts a string under a pass phrase with AES, deriving a fresh key on every call from a random
 * salt, and packs salt, IV and cipher text into one Base64 string.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace BradaBex.conventions
{
    // Symmetric encryption with a pass phrase; the result is printable (Base64 of salt, IV and cipher text).
    public static class Cipher
    {
        public static string Encrypt(string plainText, string passPhrase)
        {
            // A new 16-byte salt on each call gives a new key, so the same text and pass phrase
            // encrypt differently each time.
            byte[] salt = new byte[16];
            using (var rng = RandomNumberGenerator.Create())
                rng.GetBytes(salt);
            using (var key = new Rfc2898DeriveBytes(passPhrase, salt, 1000))
            using (var aes = Aes.Create())
            {
                // 32 bytes of PBKDF2 output make an AES-256 key, and GenerateIV supplies a random
                // 16-byte IV.
                aes.Key = key.GetBytes(32);
                aes.GenerateIV();
                byte[] data = Encoding.UTF8.GetBytes(plainText);
                byte[] cipher = aes.CreateEncryptor().TransformFinalBlock(data, 0, data.Length);
                // The layout is salt (bytes 0-15), then IV (16-31), then cipher text. With the
                // default padding, 5 bytes of text become 16, so the result is 48 bytes, or 64
                // Base64 characters.
                byte[] result = new byte[salt.Length + aes.IV.Length + cipher.Length];
                Buffer.BlockCopy(salt, 0, result, 0, salt.Length);
                Buffer.BlockCopy(aes.IV, 0, result, salt.Length, aes.IV.Length);
                Buffer.BlockCopy(cipher, 0, result, salt.Length + aes.IV.Length, cipher.Length);
                return Convert.ToBase64String(result);
            }
        }
    }
}
