using System;
using System.Configuration;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace TORSATRA.Utils
{
    /// <summary>
    /// Encrypts link parameters with a per-user salt (and the EncryptorKey setting), so a link works
    /// only for the salt that made it. The text is hexadecimal, which routing and URLs leave as it is.
    /// </summary>
    public static class CustomEncryption
    {
        public static string GetRandomSalt(string userName)
        {
            var bytes = new byte[16];
            using (var random = RandomNumberGenerator.Create())
            {
                random.GetBytes(bytes);
            }
            return userName + ":" + Convert.ToBase64String(bytes);
        }

        public static string Encrypt(string plain, string salt)
        {
            return Encrypt(plain, salt, Encryptor.Key);
        }

        public static string Decrypt(string cipher, string salt)
        {
            return Decrypt(cipher, salt, Encryptor.Key);
        }

        /// <summary>With the caller's key, for text that must be read again after a restart.</summary>
        public static string Encrypt(string plain, string salt, byte[] key)
        {
            using (var aes = Create(salt, key))
            using (var output = new MemoryStream())
            {
                using (var crypto = new CryptoStream(output, aes.CreateEncryptor(), CryptoStreamMode.Write))
                {
                    var bytes = Encoding.UTF8.GetBytes(plain);
                    crypto.Write(bytes, 0, bytes.Length);
                }
                return BitConverter.ToString(output.ToArray()).Replace("-", "");
            }
        }

        public static string Decrypt(string cipher, string salt, byte[] key)
        {
            var bytes = new byte[cipher.Length / 2];
            for (var i = 0; i < bytes.Length; i++)
            {
                bytes[i] = Convert.ToByte(cipher.Substring(i * 2, 2), 16);
            }
            using (var aes = Create(salt, key))
            using (var decryptor = aes.CreateDecryptor())
            {
                return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(bytes, 0, bytes.Length));
            }
        }

        static Aes Create(string salt, byte[] key)
        {
            var aes = Aes.Create();
            using (var derive = new Rfc2898DeriveBytes(key, Encoding.UTF8.GetBytes(salt ?? string.Empty), 1000))
            {
                aes.Key = derive.GetBytes(32);
                aes.IV = derive.GetBytes(16);
            }
            return aes;
        }
    }

    /// <summary>
    /// What is kept or handed out encrypted and must be read again after a restart (the passwords of
    /// the settings, the report links), with the EncryptorKey setting.
    /// </summary>
    public static class Encryptor
    {
        const string Salt = "Encryptor";

        internal static byte[] Key
        {
            get { return Encoding.UTF8.GetBytes(ConfigurationManager.AppSettings["EncryptorKey"]); }
        }

        public static string Encrypt(string plain)
        {
            return CustomEncryption.Encrypt(plain, Salt, Key);
        }

        public static string Decrypt(string cipher)
        {
            return CustomEncryption.Decrypt(cipher, Salt, Key);
        }
    }
}
