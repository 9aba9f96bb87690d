/*
 * Fixes screen SF_PC_109 for settings choice-menu events; subclasses supply only their event id.
 */
namespace Quavilor.ValnoRia.Analytics.Events.Settings
{
    public abstract class SettingsChoiceMenuEventLog : ValnoRiaEventLog
    {
        private const string SettingsChoiceMenuEventScreenId = "SF_PC_109";

        protected SettingsChoiceMenuEventLog(string eventId) : base(eventId, SettingsChoiceMenuEventScreenId)
        {
        }
    }
}
