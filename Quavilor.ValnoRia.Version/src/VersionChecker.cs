/*
 * Holds the device's authentication and notification protocol versions in one shared object and
 * answers questions about them. Instance creates a single checker on first use, which owns one
 * AuthenticationVersion and one NotificationVersion. Callers store the device versions with the
 * setters and then ask whether the notification pair is usable or whether the device reaches a
 * given version level.
 */
using System.Threading.Tasks;

namespace Quavilor.ValnoRia.Version
{
    public class VersionChecker
    {
        private AuthenticationVersion authenticationVersion;
        private NotificationVersion notificationVersion;
        private static VersionChecker instance;

        public static VersionChecker Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new VersionChecker();
                }

                return instance;
            }
        }

        /// <summary>
        /// The constructor is public, so a checker built directly gets its own version objects,
        /// with state kept apart from Instance.
        /// </summary>
        public VersionChecker()
        {
            authenticationVersion = AuthenticationVersion.Create();
            notificationVersion = NotificationVersion.Create();
        }

        public int GetPCAuthenticationVersion() => authenticationVersion.GetPCVersion();

        public int GetPCNotificationVersion() => notificationVersion.GetPCVersion();

        public int GetTargetDeviceAuthenticationVersion() => authenticationVersion.GetTargetDeviceVersion();

        public int GetTargetDeviceNotificationVersion() => notificationVersion.GetTargetDeviceVersion();
        
        public void SetTargetDeviceAuthenticationVersion(double version) => authenticationVersion.SetTargetDeviceVersion(version);
        
        public void SetTargetDeviceNotificationVersion(double version) => notificationVersion.SetTargetDeviceVersion(version);

        public async Task<bool> IsAvailableNotificationVersion()
        {
            // On failure, the update request is launched and awaited before false is returned; the
            // result of TriggerUpdateEvent is not used.
            if (!notificationVersion.IsAvailableVersion())
            {
                await notificationVersion.TriggerUpdateEvent();
                return false;
            }
            return true;
        }

        /// <summary>
        /// Example: with the device version set to 12.5, asking about 12 gives true and asking
        /// about 13 gives false.
        /// </summary>
        public bool IsTargetDeviceAuthenticationVersionEqualOrHigherThanThisVersion(double version) 
            => authenticationVersion.IsTargetDeviceVersionEqualOrHigherThanThisVersion(version);
        
        public bool IsTargetDeviceNotificationVersionEqualOrHigherThanThisVersion(double version) 
            => notificationVersion.IsTargetDeviceVersionEqualOrHigherThanThisVersion(version);
    }
}
