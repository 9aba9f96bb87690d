/*
 * Fixes screen SF_PC_110 for settings-detail events; subclasses pass only the event id.
 */
namespace Quavilor.ValnoRia.Analytics.Events.Settings
{
    public abstract class SettingsDetailEventLog : ValnoRiaEventLog
    {
        private const string SettingsDetailEventScreenId = "SF_PC_110";

        protected SettingsDetailEventLog(string eventId) : base(eventId, SettingsDetailEventScreenId)
        {
        }
    }
}
