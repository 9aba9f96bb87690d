/*
 * Creates random IVs as Base64 strings and decodes such strings back into bytes, so an IV can
 * travel as text and be fed to AesCtrNoPaddingCipher.Create.
 */
using System;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Security.Cryptography;

namespace Quavilor.ValnoRia.Security.Cipher
{
    public class IvGenerator
    {
        /// <summary>
        /// Sixteen bytes matches the AES block size and half of a 32-byte session key.
        /// </summary>
        private const uint DefaultIvLength = 16;

        public static byte[] GetIvFromString(string ivString)
        {
            return Convert.FromBase64String(ivString);
        }

        public static string GenerateIvString(uint length = DefaultIvLength)
        {
            return ToString(Generate(length));
        }

        private static byte[] Generate(uint length = DefaultIvLength)
        {
            return CryptographicBuffer.GenerateRandom(length).ToArray();
        }

        private static string ToString(byte[] iv)
        {
            return Convert.ToBase64String(iv);
        }
    }
}
