// Stand-in for the outside encryption library: PBKDF2 derives the key, AES encrypts with it.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Intuit.Applications.ProSeries.Utils.Encryption.Interfaces;

namespace Intuit.Applications.ProSeries.Utils.Encryption.Interfaces
{
    public interface ICryptoUtil
    {
        string GenBase64Key(string password, string salt);
        void encrypt(Stream input, Stream output, string key, string salt);
    }
}

namespace Intuit.Applications.ProSeries.Utils.Encryption
{
    public class CryptoUtil : ICryptoUtil
    {
        private readonly int _encryptCount;

        public CryptoUtil(int encryptCount)
        {
            _encryptCount = encryptCount;
        }

        /// <summary>
        /// A 256-bit key from the password and salt, after encryptCount PBKDF2 iterations.
        /// </summary>
        public string GenBase64Key(string password, string salt)
        {
            var key = Rfc2898DeriveBytes.Pbkdf2(password, Encoding.UTF8.GetBytes(salt), _encryptCount, HashAlgorithmName.SHA256, 32);
            return Convert.ToBase64String(key);
        }

        /// <summary>
        /// Writes the input encrypted with AES-CBC under the key; the IV comes from the salt, so the
        /// same input, key and salt give the same bytes. The output stream stays open.
        /// </summary>
        public void encrypt(Stream input, Stream output, string key, string salt)
        {
            using (var aes = Aes.Create())
            {
                aes.Key = Convert.FromBase64String(key);
                aes.IV = SHA256.HashData(Encoding.UTF8.GetBytes(salt))[..16];
                using (var cryptoStream = new CryptoStream(output, aes.CreateEncryptor(), CryptoStreamMode.Write, leaveOpen: true))
                {
                    input.CopyTo(cryptoStream);
                }
            }
        }
    }
}
