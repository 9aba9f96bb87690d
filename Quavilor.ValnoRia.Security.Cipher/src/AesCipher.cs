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

        override protected IBufferedCipher GetEncryptionCipher()
        {
            var cipher = GetCipher();
            cipher.Init(true, (ICipherParameters)GetParametersWithIV());

            return cipher;
        }

        override protected IBufferedCipher GetDecryptionCipher()
        {
            var cipher = GetCipher();
            cipher.Init(false, (ICipherParameters)GetParametersWithIV());

            return cipher;
        }

        private ParametersWithIV GetParametersWithIV()
        {
            return new ParametersWithIV((ICipherParameters)ParameterUtilities.CreateKeyParameter(AES, key), iv);
        }
    }
}
