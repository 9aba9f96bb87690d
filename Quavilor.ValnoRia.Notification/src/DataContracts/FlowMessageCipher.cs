/*
 * Encrypts and decrypts message bytes with one of two session ciphers kept in static properties
 * that all callers share. Create must run first to build both ciphers from the authenticated
 * device's session key. Until then, Encrypt and Decrypt return null through the null-conditional
 * calls. For each call, the target device's authentication version selects which cipher is used.
 */
using Quavilor.Foundation.Diagnostics;
using Quavilor.ValnoRia.Security.Cipher;
using Quavilor.ValnoRia.Settings.Authentication;
using Quavilor.ValnoRia.Version;

namespace Quavilor.ValnoRia.Notification.DataContracts
{
    public class FlowMessageCipher
    {
        /// <summary>
        /// AES-CTR without padding, used for targets below authentication version 13.
        /// </summary>
        public static SessionCipher CTRSessionCipher { get; private set; }

        /// <summary>
        /// AES-CBC with PKCS5 padding, used for targets at authentication version 13 or higher.
        /// </summary>
        public static SessionCipher CBCSessionCipher { get; private set; }

        /// <summary>
        /// Replaces both ciphers together, each built from the same SessionKey read; if there is no
        /// authenticated device, null is passed to both constructors.
        /// </summary>
        public static void Create()
        {
            CTRSessionCipher = new AesCtrNoPaddingCipher(AuthenticationLocalSettings.AuthenticatedDevice?.SessionKey);
            CBCSessionCipher = new AesCbcPkcs5PaddingCipher(AuthenticationLocalSettings.AuthenticatedDevice?.SessionKey);
        }

        /// <summary>
        /// Example: a target at authentication version 12 gets CTR and one at 13 gets CBC. The peer
        /// must make the same choice, or the bytes will not decrypt.
        /// </summary>
        public static byte[] Encrypt(byte[] bytes)
        {
            if (VersionChecker.Instance.IsTargetDeviceAuthenticationVersionEqualOrHigherThanThisVersion(13))
            {
                LogManager.Instance.Write("CBC");
                return CBCSessionCipher?.EncryptData(bytes);
            }
            LogManager.Instance.Write("CTR");
            return CTRSessionCipher?.EncryptData(bytes);
        }

        /// <summary>
        /// Mirrors Encrypt's version test, so a message is decrypted with the same mode it would be
        /// encrypted with for this target.
        /// </summary>
        public static byte[] Decrypt(byte[] bytes)
        {
            if (VersionChecker.Instance.IsTargetDeviceAuthenticationVersionEqualOrHigherThanThisVersion(13))
            {
                LogManager.Instance.Write("CBC");
                return CBCSessionCipher?.DecryptData(bytes);
            }
            LogManager.Instance.Write("CTR");
            return CTRSessionCipher?.DecryptData(bytes);
        }
    }
}
