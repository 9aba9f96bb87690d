/*
 * Manage-devices event with fixed id 9050, recorded under screen SF_PC_111 with no extra data.
 */
namespace Quavilor.ValnoRia.Analytics.Events.Settings
{
    public class ManageDevicesSettingButtonEventLog : SettingsManageDevicesEventLog
    {
        private const string ManageDevicesSettingButtonEventId = "9050";

        public ManageDevicesSettingButtonEventLog() : base(ManageDevicesSettingButtonEventId)
        {
        }
    }
}
