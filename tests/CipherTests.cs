/*
 * Checks the session ciphers against AES computed directly with System.Security.Cryptography,
 * using a 32-byte session key whose first 16 bytes are the AES key and whose last 16 bytes are the
 * IV or the starting counter. Each test encrypts the same JSON payload and then decrypts it or
 * rebuilds its first keystream byte independently. The CTR tests also check that partial
 * encryption continues one stream, that an IV from IvGenerator takes the place of the key's second
 * half, and that an IV of the wrong length leaves data unencrypted.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Quavilor.ValnoRia.Security.Cipher;
using Xunit;

namespace Tests
{
    public class CipherTests
    {
        /// <summary>
        /// Bytes 1 to 32, so the two halves differ and a swapped key and IV would fail the checks.
        /// </summary>
        private static readonly byte[] SessionKey = Enumerable.Range(1, 32).Select(i => (byte)i).ToArray();
        private static readonly byte[] Plain = Encoding.UTF8.GetBytes("{\"command\":\"notification\",\"body\":\"hello\"}");

        /// <summary>
        /// Index 0 gives bytes 1 to 16 of the session key and index 1 gives bytes 17 to 32.
        /// </summary>
        private static byte[] Half(int index) => SessionKey.Skip(index * 16).Take(16).ToArray();

        /// <summary>
        /// Encrypts one 16-byte block with no chaining or padding, which gives the first CTR
        /// keystream block when the block passed in is the initial counter.
        /// </summary>
        private static byte[] AesEcbBlock(byte[] key, byte[] block)
        {
            using (var aes = Aes.Create())
            {
                aes.Mode = CipherMode.ECB;
                aes.Padding = PaddingMode.None;
                return aes.CreateEncryptor(key, null).TransformFinalBlock(block, 0, 16);
            }
        }

        [Fact]
        public void CbcUsesFirstHalfAsKeyAndSecondHalfAsIv()
        {
            var cipher = new AesCbcPkcs5PaddingCipher(SessionKey);
            var encrypted = cipher.EncryptData(Plain);

            using (var aes = Aes.Create())
            {
                // Aes.Create defaults to CBC with PKCS7 padding, so this decrypts only if the
                // first half is the key and the second half is the IV.
                var decrypted = aes.CreateDecryptor(Half(0), Half(1)).TransformFinalBlock(encrypted, 0, encrypted.Length);
                Assert.Equal(Plain, decrypted);
            }

            Assert.Equal(Plain, cipher.DecryptData(encrypted));
        }

        [Fact]
        public void CtrRoundTripsAndStartsFromTheSecondHalfAsCounter()
        {
            var cipher = AesCtrNoPaddingCipher.Create(SessionKey, null, false);
            var encrypted = cipher.EncryptData(Plain);

            // CTR adds no padding, so the ciphertext is exactly as long as the plaintext.
            Assert.Equal(Plain.Length, encrypted.Length);
            var keyStream = AesEcbBlock(Half(0), Half(1));
            // Only the first byte is compared, which fixes the initial counter without depending
            // on how the counter is incremented.
            Assert.Equal(Plain[0] ^ keyStream[0], encrypted[0]);
            Assert.Equal(Plain, cipher.DecryptData(encrypted));
        }

        [Fact]
        public void CtrPartialDataContinuesTheStream()
        {
            var cipher = new AesCtrNoPaddingCipher(SessionKey);
            // A separate instance starts its own stream from the beginning and gives the reference
            // ciphertext.
            var whole = new AesCtrNoPaddingCipher(SessionKey).EncryptData(Plain);

            // The split at 20 bytes falls inside the second 16-byte block, so the next call must
            // resume mid-block for the concatenation to match the whole encryption.
            var first = cipher.EncryptPartialData(Plain.Take(20).ToArray());
            var rest = cipher.EncryptData(Plain.Skip(20).ToArray());

            Assert.Equal(whole, first.Concat(rest).ToArray());
        }

        [Fact]
        public void DynamicIvReplacesTheSecondHalfOfTheSessionKey()
        {
            var ivString = IvGenerator.GenerateIvString();
            var iv = IvGenerator.GetIvFromString(ivString);
            Assert.Equal(16, iv.Length);

            var dynamic = AesCtrNoPaddingCipher.Create(SessionKey, ivString, true);
            var encrypted = dynamic.EncryptData(Plain);

            // The first ciphertext byte matches a keystream built from the first key half and the
            // generated IV, so the IV replaced the second half.
            Assert.Equal(Plain[0] ^ AesEcbBlock(Half(0), iv)[0], encrypted[0]);
            Assert.Equal(Plain, new AesCtrNoPaddingCipher(SessionKey, iv).DecryptData(encrypted));
            Assert.NotEqual(ivString, IvGenerator.GenerateIvString());
        }

        [Fact]
        public void IvOfTheWrongLengthLeavesDataUnencrypted()
        {
            // An 8-byte IV is not a valid 16-byte AES block, and the cipher is expected to report
            // no session key and return its input unchanged.
            var cipher = new AesCtrNoPaddingCipher(SessionKey, new byte[8]);

            Assert.False(cipher.IsSessionKeyExist);
            Assert.Equal(Plain, cipher.EncryptData(Plain));
        }
    }
}
