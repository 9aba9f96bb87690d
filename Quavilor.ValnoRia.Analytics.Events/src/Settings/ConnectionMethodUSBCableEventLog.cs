/*
 * Choice-menu event with fixed id 9040, recorded under screen SF_PC_109 with no extra data.
 */
namespace Quavilor.ValnoRia.Analytics.Events.Settings
{
    public class ConnectionMethodUSBCableEventLog : SettingsChoiceMenuEventLog
    {
        private const string ConnectionMethodUSBCableEventId = "9040";

        public ConnectionMethodUSBCableEventLog() : base(ConnectionMethodUSBCableEventId)
        {
        }
    }
}
