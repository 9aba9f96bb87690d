/*
 * Handles a flow message asking to start Wi-Fi Direct as owner. It reads the peer MAC address from
 * the message result and hands it to the shared connector to begin connecting.
 */
using Quavilor.Foundation.Diagnostics;
using Quavilor.ValnoRia.Notification.Connection;
using Quavilor.ValnoRia.Notification.Data;
using Quavilor.ValnoRia.Notification.DataContracts;
using System.Threading.Tasks;

namespace Quavilor.ValnoRia.Notification.Receiver
{
    public class RecvWidiStartOwnerCommand : RecvFlowCommand
    {
        public RecvWidiStartOwnerCommand(FlowMessage message)
            : base(message)
        {
        }

        public override async Task Execute()
        {
            var macAddress = Message.Result;

            // A null or empty result is logged and the command ends without starting any
            // connection.
            if (string.IsNullOrEmpty(macAddress))
            {
                LogManager.Instance.Write("MAC in null");
                return;
            }

            LogManager.Instance.Write($"MAC Address :{macAddress}");

            // The address is passed as the raw result string, with no format check here.
            WiFiDirectConnector.Instance.StartWiFiDirectConnection(macAddress);
        }
    }
}
