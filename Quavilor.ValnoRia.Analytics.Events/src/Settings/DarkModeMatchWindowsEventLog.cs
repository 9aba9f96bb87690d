/*
 * Choice-menu event with fixed id 9045 under screen SF_PC_109, taking no arguments.
 */
namespace Quavilor.ValnoRia.Analytics.Events.Settings
{
    public class DarkModeMatchWindowsEventLog : SettingsChoiceMenuEventLog
    {
        private const string DarkModeMatchWindowsEventId = "9045";

        public DarkModeMatchWindowsEventLog() : base(DarkModeMatchWindowsEventId)
        {
        }
    }
}
