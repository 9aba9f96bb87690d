/*
 * Choice-menu event with fixed id 9038, recorded under screen SF_PC_109 with no extra data.
 */
namespace Quavilor.ValnoRia.Analytics.Events.Settings
{
    public class ConnectionMethodBluetoothEventLog : SettingsChoiceMenuEventLog
    {
        private const string ConnectionMethodBluetoothEventId = "9038";

        public ConnectionMethodBluetoothEventLog() : base(ConnectionMethodBluetoothEventId)
        {
        }
    }
}
