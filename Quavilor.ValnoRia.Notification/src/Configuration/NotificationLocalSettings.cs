/*
 * Holds notification preferences. Two flags are persisted in local settings and read as false when
 * never written. A do-not-disturb flag lives only in a static field, so it resets to false
 * whenever the process restarts.
 */
using Quavilor.Storage;

namespace Quavilor.ValnoRia.Notification.Configuration
{
    public class NotificationLocalSettings
    {
        public static bool IsBlockClipboardToast
        {
            get
            {
                var value = LocalSettings.GetLocalSettings("IsBlockClipboardToast");
                return value != null && (bool)value;
            }
            set => LocalSettings.SetLocalSettings("IsBlockClipboardToast", value);
        }
        public static bool IsMobileHotspotWarningMessageChecked
        {
            get
            {
                var value = LocalSettings.GetLocalSettings("IsMobileHotspotWarningMessageChecked");
                return value != null && (bool)value;
            }
            set => LocalSettings.SetLocalSettings("IsMobileHotspotWarningMessageChecked", value);
        }
        /// <summary>
        /// Not persisted, unlike the flags above.
        /// </summary>
        static bool _doNotDisturbMode = false;
        public static bool DoNotDisturbMode
        {
            get
            {
                return _doNotDisturbMode;
            }
            set
            {
                _doNotDisturbMode = value;
            }
        }
    }
}
