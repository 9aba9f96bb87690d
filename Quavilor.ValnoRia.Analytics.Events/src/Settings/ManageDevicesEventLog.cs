/*
 * Settings-screen event with fixed id 9032 under SF_PC_108 and no data.
 */
namespace Quavilor.ValnoRia.Analytics.Events.Settings
{
    public class ManageDevicesEventLog : SettingsEventLog
    {
        private const string ManageDevicesEventId = "9032";

        public ManageDevicesEventLog() : base(ManageDevicesEventId)
        {
        }
    }
}
