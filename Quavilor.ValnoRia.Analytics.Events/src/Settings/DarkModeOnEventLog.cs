/*
 * Choice-menu event with fixed id 9043 under SF_PC_109 and no data.
 */
namespace Quavilor.ValnoRia.Analytics.Events.Settings
{
    public class DarkModeOnEventLog : SettingsChoiceMenuEventLog
    {
        private const string DarkModeOnEventId = "9043";

        public DarkModeOnEventLog() : base(DarkModeOnEventId)
        {
        }
    }
}
