using Quavilor.Storage;
using System;
using System.Security.Cryptography;
using System.Text;

namespace Quavilor.Security.Cryptography
{
    /// <summary>
    /// AES-256 in CBC mode with PKCS7 padding, for texts handed from one process of the package to
    /// another. The key is made once and kept in the local settings, which those processes share;
    /// each text gets its own IV, written before the cipher text, and the whole is Base64.
    /// </summary>
    public static class AesCryptography
    {
        private const string KeySettingName = "AesCryptographyKey";

        public static string Encrypt(string plainText)
        {
            using (var aes = CreateAes())
            {
                aes.GenerateIV();
                using (var encryptor = aes.CreateEncryptor())
                {
                    var plainBytes = Encoding.UTF8.GetBytes(plainText);
                    var cipherBytes = encryptor.TransformFinalBlock(plainBytes, 0, plainBytes.Length);

                    var result = new byte[aes.IV.Length + cipherBytes.Length];
                    Buffer.BlockCopy(aes.IV, 0, result, 0, aes.IV.Length);
                    Buffer.BlockCopy(cipherBytes, 0, result, aes.IV.Length, cipherBytes.Length);
                    return Convert.ToBase64String(result);
                }
            }
        }

        public static string Decrypt(string cipherText)
        {
            var data = Convert.FromBase64String(cipherText);
            using (var aes = CreateAes())
            {
                var iv = new byte[aes.BlockSize / 8];
                Buffer.BlockCopy(data, 0, iv, 0, iv.Length);
                aes.IV = iv;
                using (var decryptor = aes.CreateDecryptor())
                {
                    var plainBytes = decryptor.TransformFinalBlock(data, iv.Length, data.Length - iv.Length);
                    return Encoding.UTF8.GetString(plainBytes);
                }
            }
        }

        private static Aes CreateAes()
        {
            var aes = Aes.Create();
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.PKCS7;
            aes.Key = GetKey();
            return aes;
        }

        private static byte[] GetKey()
        {
            var key = LocalSettings.GetLocalSettings(KeySettingName) as byte[];
            if (key == null)
            {
                key = new byte[32];
                using (var random = RandomNumberGenerator.Create())
                {
                    random.GetBytes(key);
                }

                LocalSettings.SetLocalSettings(KeySettingName, key);
            }

            return key;
        }
    }
}
