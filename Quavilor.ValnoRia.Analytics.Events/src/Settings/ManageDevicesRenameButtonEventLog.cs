/*
 * Manage-devices event with fixed id 9051, recorded under screen SF_PC_111 with no data.
 */
namespace Quavilor.ValnoRia.Analytics.Events.Settings
{
    public class ManageDevicesRenameButtonEventLog : SettingsManageDevicesEventLog
    {
        private const string ManageDevicesRenameButtonEventId = "9051";

        public ManageDevicesRenameButtonEventLog() : base(ManageDevicesRenameButtonEventId)
        {
        }
    }
}
