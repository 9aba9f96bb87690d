/*
 * Choice-menu event with fixed id 9039, recorded under screen SF_PC_109 with no extra data.
 */
namespace Quavilor.ValnoRia.Analytics.Events.Settings
{
    public class ConnectionMethodWiFiOrLANEventLog : SettingsChoiceMenuEventLog
    {
        private const string ConnectionMethodWiFiOrLANEventId = "9039";

        public ConnectionMethodWiFiOrLANEventLog() : base(ConnectionMethodWiFiOrLANEventId)
        {
        }
    }
}
