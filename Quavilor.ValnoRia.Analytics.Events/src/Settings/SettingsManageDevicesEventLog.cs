/*
 * Fixes screen SF_PC_111 for manage-devices settings events; subclasses supply only their event
 * id.
 */
namespace Quavilor.ValnoRia.Analytics.Events.Settings
{
    public abstract class SettingsManageDevicesEventLog : ValnoRiaEventLog
    {
        private const string SettingsManageDevicesEventScreenId = "SF_PC_111";

        protected SettingsManageDevicesEventLog(string eventId) : base(eventId, SettingsManageDevicesEventScreenId)
        {
        }
    }
}
