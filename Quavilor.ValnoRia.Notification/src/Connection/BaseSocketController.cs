/*
 * Builds the session cipher for socket messages from the authenticated device's session key and a
 * caller-supplied IV string.
 */
using Quavilor.ValnoRia.Security.Cipher;
using Quavilor.ValnoRia.Settings.Authentication;
using Quavilor.ValnoRia.Version;

namespace Quavilor.ValnoRia.Notification.Connection {

    public abstract class BaseSocketController {

        public SessionCipher GetCipher(string ivString) {
            var sessionKey = AuthenticationLocalSettings.AuthenticatedDevice?.SessionKey;
            var isDynamicIvAllowed = IsDynamicIvAllowed(ivString);
            return AesCtrNoPaddingCipher.Create(sessionKey,ivString, isDynamicIvAllowed);
        }

        /// <summary>
        /// True only for a non-empty IV on a target device with notification version 14 or higher;
        /// an empty IV or version 13 turns dynamic IVs off.
        /// </summary>
        private bool IsDynamicIvAllowed(string ivString) {
            return
                !string.IsNullOrEmpty(ivString) &&
                VersionChecker.Instance.IsTargetDeviceNotificationVersionEqualOrHigherThanThisVersion(14d);
        }
    }
}
