/*
 * Choice-menu event with fixed id 9044 under screen SF_PC_109 and no data.
 */
namespace Quavilor.ValnoRia.Analytics.Events.Settings
{
    public class DarkModeOffEventLog : SettingsChoiceMenuEventLog
    {
        private const string DarkModeOffEventId = "9044";

        public DarkModeOffEventLog() : base(DarkModeOffEventId)
        {
        }
    }
}
