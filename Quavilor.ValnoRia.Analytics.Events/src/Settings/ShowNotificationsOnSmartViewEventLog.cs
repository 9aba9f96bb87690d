/*
 * Event 9042 logged under the settings choice-menu screen SF_PC_109, with no arguments or data.
 */
namespace Quavilor.ValnoRia.Analytics.Events.Settings
{
    public class ShowNotificationsOnSmartViewEventLog : SettingsChoiceMenuEventLog
    {
        private const string ShowNotificationsOnSmartViewEventId = "9042";

        public ShowNotificationsOnSmartViewEventLog() : base(ShowNotificationsOnSmartViewEventId)
        {
        }
    }
}
