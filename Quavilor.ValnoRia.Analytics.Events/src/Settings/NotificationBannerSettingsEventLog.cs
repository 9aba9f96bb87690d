/*
 * Settings-screen event with fixed id 9035 under SF_PC_108, taking no arguments and carrying no
 * data.
 */
namespace Quavilor.ValnoRia.Analytics.Events.Settings
{
    public class NotificationBannerSettingsEventLog : SettingsEventLog
    {
        private const string NotificationBannerSettingsEventId = "9035";

        public NotificationBannerSettingsEventLog() : base(NotificationBannerSettingsEventId)
        {
        }
    }
}
