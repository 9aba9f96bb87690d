/*
 * Settings-screen event with fixed id 9034 under SF_PC_108 and no data.
 */
namespace Quavilor.ValnoRia.Analytics.Events.Settings
{
    public class ShowNotificationsEventLog : SettingsEventLog
    {
        private const string ShowNotificationsEventId = "9034";

        public ShowNotificationsEventLog() : base(ShowNotificationsEventId)
        {
        }
    }
}
