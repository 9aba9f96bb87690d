/*
 * Event 9041 logged under the settings choice-menu screen SF_PC_109, not the main settings screen,
 * with no data attached.
 */
namespace Quavilor.ValnoRia.Analytics.Events.Settings
{
    public class ShowNotificationsOnNotificationDashboardEventLog : SettingsChoiceMenuEventLog
    {
        private const string ShowNotificationsOnNotificationDashboardEventId = "9041";

        public ShowNotificationsOnNotificationDashboardEventLog() : base(ShowNotificationsOnNotificationDashboardEventId)
        {
        }
    }
}
