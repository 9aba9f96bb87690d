/*
 * Turns the key and IV held by the session cipher into initialized AES ciphers, one for each
 * direction, and leaves the mode and padding to subclasses through GetCipher.
 */
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Security;

namespace Quavilor.ValnoRia.Security.Cipher
{
    public abstract class AesCipher : SessionCipher
    {
        private static readonly string AES = "AES";

        protected abstract IBufferedCipher GetCipher();

        protected AesCipher(byte[] sessionKey)
            : base(sessionKey) { }

        protected AesCipher(byte[] sessionKey, byte[] iv)
            : base(sessionKey, iv) { }

        /// <summary>
        /// Runs from the base constructor, so a subclass's GetCipher must not depend on anything
        /// that the subclass constructor body sets.
        /// </summary>
        override protected IBufferedCipher GetEncryptionCipher()
        {
            var cipher = GetCipher();
            cipher.Init(true, GetParametersWithIV());

            return cipher;
        }

        override protected IBufferedCipher GetDecryptionCipher()
        {
            var cipher = GetCipher();
            cipher.Init(false, GetParametersWithIV());

            return cipher;
        }

        private ParametersWithIV GetParametersWithIV()
        {
            return new ParametersWithIV(ParameterUtilities.CreateKeyParameter(AES, key), iv);
        }
    }
}
