/*
 * Manage-devices event with fixed id 9052, recorded under screen SF_PC_111 with no extra data.
 */
namespace Quavilor.ValnoRia.Analytics.Events.Settings
{
    public class ManageDevicesDeregisterButtonEventLog : SettingsManageDevicesEventLog
    {
        private const string ManageDevicesDeregisterButtonEventId = "9052";

        public ManageDevicesDeregisterButtonEventLog() : base(ManageDevicesDeregisterButtonEventId)
        {
        }
    }
}
