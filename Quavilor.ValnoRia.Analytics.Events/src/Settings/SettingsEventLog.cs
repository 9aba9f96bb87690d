/*
 * Fixes screen SF_PC_108 for main settings events; subclasses pass only their event id.
 */
namespace Quavilor.ValnoRia.Analytics.Events.Settings
{
    public abstract class SettingsEventLog : ValnoRiaEventLog
    {
        private const string SettingsEventScreenId = "SF_PC_108";

        protected SettingsEventLog(string eventId) : base(eventId, SettingsEventScreenId)
        {
        }
    }
}
