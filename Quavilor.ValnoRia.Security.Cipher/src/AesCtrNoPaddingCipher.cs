/*
 * Provides AES in counter mode without padding and chooses where its IV comes from: either the
 * second half of the session key or a Base64 string passed in.
 */
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Security;
using Quavilor.Foundation.Diagnostics;

namespace Quavilor.ValnoRia.Security.Cipher
{
    public class AesCtrNoPaddingCipher : AesCipher
    {
        private static readonly string AES_CTR_NoPadding = "AES/CTR/NoPadding";

        public AesCtrNoPaddingCipher(byte[] sessionKey)
            : base(sessionKey) { }

        public AesCtrNoPaddingCipher(byte[] sessionKey, byte[] iv)
            : base(sessionKey, iv) { }

        protected override IBufferedCipher GetCipher()
        {
            return CipherUtilities.GetCipher(AES_CTR_NoPadding);
        }

        /// <summary>
        /// With isDynamicIvAllowed false, ivString is ignored. With it true, the decoded IV must be
        /// half the session key's length, or the base constructor leaves the cipher uninitialized
        /// and data passes through unchanged.
        /// </summary>
        public static AesCtrNoPaddingCipher Create(byte[] sessionKey, string ivString, bool isDynamicIvAllowed)
        {
            if (!isDynamicIvAllowed)
            {
                return GetLegacyCipher(sessionKey);
            }

            return GetDynamicIvCipher(sessionKey, ivString);
        }

        private static AesCtrNoPaddingCipher GetDynamicIvCipher(byte[] sessionKey, string ivString)
        {
            // Throws a FormatException if ivString is not valid Base64.
            var iv = IvGenerator.GetIvFromString(ivString);

            LogManager.Instance.Write($"IV length : {iv.Length}");

            return new AesCtrNoPaddingCipher(sessionKey, iv);
        }

        private static AesCtrNoPaddingCipher GetLegacyCipher(byte[] sessionKey)
        {
            return new AesCtrNoPaddingCipher(sessionKey);
        }
    }
}
