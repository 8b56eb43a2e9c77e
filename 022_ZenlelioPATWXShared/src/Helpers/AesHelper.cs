/*
 * Encrypts and decrypts strings with AES-256 in CBC mode under one built-in passphrase, and passes
 * ciphertext around as Base64 text. Each public method UTF-8 encodes the constant passphrase and
 * hashes it with SHA-256. It then hands the 32-byte hash to a private worker, which stretches it
 * with PBKDF2 (Rfc2898DeriveBytes, 1000 iterations, fixed salt) into both the key and the IV.
 * Because the key, IV and salt all come from constants, EncryptString and DecryptString are exact
 * inverses, and the same plaintext always yields the same ciphertext.
 */
using System.IO;
using System.Security.Cryptography;
using System.Text;
using NLog;

namespace Zenlelio.PA.TWX.Shared.Helpers
{
    public static class AesHelper
    {
        private const string _CryptoKey = "<CRYPTO_KEY_PLACEHOLDER>";

        public static string DecryptString(string msg)
        {
            var bCryptoKey = Encoding.UTF8.GetBytes(_CryptoKey);
            // Input that is not valid Base64 throws here, before any decryption is tried.
            var bMessage = System.Convert.FromBase64String(msg);
            bCryptoKey = SHA256.Create().ComputeHash(bCryptoKey);
            var bDecrypted = AES_Decrypt(bMessage, bCryptoKey);
            return Encoding.UTF8.GetString(bDecrypted);
        }

        /// <summary>
        /// Writes the ciphertext through a decryptor stream into memory. Disposing the CryptoStream
        /// flushes the last block and removes the default PKCS7 padding, so a wrong key or damaged
        /// input throws there.
        /// </summary>
        private static byte[] AES_Decrypt(byte[] bytesToBeDecrypted, byte[] passwordBytes)
        {
            byte[] decryptedBytes = null;
            var saltBytes = Encoding.UTF8.GetBytes("<SALT_PLACEHOLDER>");

            using (var ms = new MemoryStream())
            {
                using (var AES = Aes.Create())
                {
                    AES.KeySize = 256;
                    AES.BlockSize = 128;
                    // The key is read first (32 bytes) and the IV next (16 bytes) from one PBKDF2
                    // stream. AES_Encrypt reads them in the same order, and the two must match for
                    // decryption to succeed.
                    var key = new Rfc2898DeriveBytes(passwordBytes, saltBytes, 1000);
                    AES.Key = key.GetBytes(AES.KeySize / 8);
                    AES.IV = key.GetBytes(AES.BlockSize / 8);
                    AES.Mode = CipherMode.CBC;
                    using (var cs = new CryptoStream(ms, AES.CreateDecryptor(), CryptoStreamMode.Write))
                    {
                        cs.Write(bytesToBeDecrypted, 0, bytesToBeDecrypted.Length);
                    }

                    // The bytes are taken only after the inner using has closed the CryptoStream,
                    // because the final block is written on dispose.
                    decryptedBytes = ms.ToArray();
                }
            }

            return decryptedBytes;
        }

        public static string EncryptString(string msg)
        {
            var bCryptoKey = Encoding.UTF8.GetBytes(_CryptoKey);
            var bMessage = Encoding.UTF8.GetBytes(msg);
            bCryptoKey = SHA256.Create().ComputeHash(bCryptoKey);
            return System.Convert.ToBase64String(AES_Encrypt(bMessage, bCryptoKey));
        }

        /// <summary>
        /// Works the same way as AES_Decrypt but with an encryptor. Padding rounds the output up to
        /// the next multiple of 16 bytes, so 20 bytes of UTF-8 become 32, and exactly 16 also
        /// become 32.
        /// </summary>
        private static byte[] AES_Encrypt(byte[] bytesToBeEncrypted, byte[] passwordBytes)
        {
            byte[] encryptedBytes = null;
            var saltBytes = Encoding.UTF8.GetBytes("<SALT_PLACEHOLDER>");

            using (var ms = new MemoryStream())
            {
                using (var AES = Aes.Create())
                {
                    AES.KeySize = 256;
                    AES.BlockSize = 128;
                    var key = new Rfc2898DeriveBytes(passwordBytes, saltBytes, 1000);
                    AES.Key = key.GetBytes(AES.KeySize / 8);
                    AES.IV = key.GetBytes(AES.BlockSize / 8);
                    AES.Mode = CipherMode.CBC;
                    using (var cs = new CryptoStream(ms, AES.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        cs.Write(bytesToBeEncrypted, 0, bytesToBeEncrypted.Length);
                    }

                    encryptedBytes = ms.ToArray();
                }
            }

            return encryptedBytes;
        }
    }
}
