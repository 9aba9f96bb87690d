/*
 * Supplies AES in CBC mode with PKCS5 padding to the shared session cipher machinery. Key and IV
 * handling come entirely from the base classes.
 */
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Security;

namespace Quavilor.ValnoRia.Security.Cipher
{
    public class AesCbcPkcs5PaddingCipher : AesCipher
    {
        private static readonly string AES_CBC_PKCS5Padding = "AES/CBC/PKCS5Padding";

        public AesCbcPkcs5PaddingCipher(byte[] sessionKey)
            : base(sessionKey) { }

        public AesCbcPkcs5PaddingCipher(byte[] sessionKey, byte[] iv)
            : base(sessionKey, iv) { }

        protected override IBufferedCipher GetCipher()
        {
            return CipherUtilities.GetCipher(AES_CBC_PKCS5Padding);
        }
    }
}
