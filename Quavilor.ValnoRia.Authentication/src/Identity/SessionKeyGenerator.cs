/*
 * Derives a session key as the HMAC-SHA256 of the local session key, using the remote session key
 * as the HMAC key, which gives a 32-byte result. If either input is null it returns null instead
 * of a key, so callers must check for null.
 */
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Security.Cryptography;
using Windows.Security.Cryptography.Core;

namespace Quavilor.ValnoRia.Authentication.Identity
{
    public class SessionKeyGenerator
    {
        public static byte[] CreateSessionKey(byte[] remoteSessionKey, byte[] localSessionKey)
        {
            byte[] sessionKey = null;

            if (remoteSessionKey != null && localSessionKey != null)
            {
                var remoteMacKey = MacAlgorithmProvider.OpenAlgorithm(MacAlgorithmNames.HmacSha256).CreateKey(remoteSessionKey.AsBuffer());
                var sessionKeyBuffer = CryptographicEngine.Sign(remoteMacKey, localSessionKey.AsBuffer());
                if (sessionKeyBuffer != null)
                {
                    sessionKey = sessionKeyBuffer.ToArray();
                }
            }

            return sessionKey;
        }
    }
}
