/*
 * Maps a Wi-Fi Direct status string carried in a flow message to a WiFiDirectStatus value and
 * reports it to the shared connector's status handler. The mapping is a fixed table of four
 * strings, and anything else falls back to None.
 */
using Quavilor.Foundation.Diagnostics;
using Quavilor.ValnoRia.Notification.Connection;
using Quavilor.ValnoRia.Notification.DataContracts;
using System.Threading.Tasks;

namespace Quavilor.ValnoRia.Notification.Receiver
{
    public class RecvWidiStatusChangedCommand : RecvFlowCommand
    {
        /// <summary>
        /// These are the exact strings expected in Message.Body.WiDiStatus.Status; matching is
        /// ordinal and case-sensitive.
        /// </summary>
        private const string WiFiDirectStatus_DiscoverStarted = "DISCOVER_STARTED";
        private const string WiFiDirectStatus_Connected = "WIDI_CONNECTED";
        private const string WiFiDirectStatus_ConnectionFailed = "WIDI_CONNECTION_FAILED";
        private const string WiFiDirectStatus_ConnectionClosed = "WIDI_CONNECTION_CLOSED";

        public RecvWidiStatusChangedCommand(FlowMessage message)
            : base(message)
        {
        }

        public override async Task Execute()
        {
            LogManager.Instance.Write("(+)");

            // Expects Message.Body and its WiDiStatus to be present, since both are read without
            // checks before the connector is notified.
            WiFiDirectConnector.Instance.OnStatusChanged(ToWiFiDirectStatus(Message.Body.WiDiStatus.Status));
        }

        private WiFiDirectStatus ToWiFiDirectStatus(string result)
        {
            // Starting from None means any unlisted string, including null, reports None; for
            // example "widi_connected" in lower case matches no case and yields None.
            var wiFiDirectStatus = WiFiDirectStatus.None;

            switch (result)
            {
                case WiFiDirectStatus_DiscoverStarted:
                    wiFiDirectStatus = WiFiDirectStatus.DiscoverStarted;
                    break;
                case WiFiDirectStatus_Connected:
                    wiFiDirectStatus = WiFiDirectStatus.Connected;
                    break;
                case WiFiDirectStatus_ConnectionFailed:
                    wiFiDirectStatus = WiFiDirectStatus.ConnectionFailed;
                    break;
                case WiFiDirectStatus_ConnectionClosed:
                    wiFiDirectStatus = WiFiDirectStatus.ConnectionClosed;
                    break;
                default:
                    break;
            }

            return wiFiDirectStatus;
        }
    }
}
