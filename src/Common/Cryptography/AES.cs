using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Common.Cryptography
{
    /// <summary>
    /// AES-256-CBC with PKCS7 padding. The key is PBKDF2 (SHA-1, 1000 rounds) over the password with
    /// the UTF-8 bytes of the salt; the IV is the UTF-8 bytes of the iv string, cut or zero-padded
    /// to 16. Strings travel as base64 of the ciphertext, files hold the raw ciphertext.
    /// </summary>
    public static class AES
    {
        private const int Iterations = 1000;

        public static string Decrypt(string cipherText, string password, string salt, string iv)
        {
            return Encoding.UTF8.GetString(DecryptToBytes(Convert.FromBase64String(cipherText), password, salt, iv));
        }

        public static byte[] DecryptToBytes(byte[] cipherBytes, string password, string salt, string iv)
        {
            using (Aes aes = Create(password, salt, iv))
            {
                return aes.DecryptCbc(cipherBytes, aes.IV);
            }
        }

        public static string DecryptFile(string filepath, string password, string salt, string iv)
        {
            return Encoding.UTF8.GetString(DecryptFileToBytes(filepath, password, salt, iv));
        }

        public static byte[] DecryptFileToBytes(string filepath, string password, string salt, string iv)
        {
            return DecryptToBytes(File.ReadAllBytes(filepath), password, salt, iv);
        }

        public static void EncryptToFile(string filepath, string data, string password, string salt, string iv)
        {
            EncryptToFile(filepath, Encoding.UTF8.GetBytes(data), password, salt, iv);
        }

        public static void EncryptToFile(string filepath, byte[] data, string password, string salt, string iv)
        {
            using (Aes aes = Create(password, salt, iv))
            {
                File.WriteAllBytes(filepath, aes.EncryptCbc(data, aes.IV));
            }
        }

        private static Aes Create(string password, string salt, string iv)
        {
            Aes aes = Aes.Create();
            aes.Key = Rfc2898DeriveBytes.Pbkdf2(Encoding.UTF8.GetBytes(password),
                Encoding.UTF8.GetBytes(salt), Iterations, HashAlgorithmName.SHA1, 32);
            byte[] ivBytes = new byte[16];
            byte[] given = Encoding.UTF8.GetBytes(iv);
            Array.Copy(given, ivBytes, Math.Min(given.Length, ivBytes.Length));
            aes.IV = ivBytes;
            return aes;
        }
    }
}
