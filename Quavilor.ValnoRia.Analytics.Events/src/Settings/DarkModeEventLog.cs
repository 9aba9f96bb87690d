/*
 * Settings-screen event with fixed id 9036 under SF_PC_108, with no data.
 */
namespace Quavilor.ValnoRia.Analytics.Events.Settings
{
    public class DarkModeEventLog : SettingsEventLog
    {
        private const string DarkModeEventId = "9036";

        public DarkModeEventLog() : base(DarkModeEventId)
        {
        }
    }
}
