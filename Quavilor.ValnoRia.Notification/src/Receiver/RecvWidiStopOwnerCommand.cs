/*
 * Handles a flow message to stop Wi-Fi Direct ownership by deinitializing the shared connector.
 * The disconnect reason passed to the connector is chosen from the message result.
 */
using Quavilor.Foundation.Diagnostics;
using Quavilor.ValnoRia.Notification.Connection;
using Quavilor.ValnoRia.Notification.DataContracts;
using System.Threading.Tasks;

namespace Quavilor.ValnoRia.Notification.Receiver
{
    public class RecvWidiStopOwnerCommand : RecvFlowCommand
    {
        public RecvWidiStopOwnerCommand(FlowMessage message)
            : base(message)
        {
        }

        private const string CantTurnOnWiFiFromPhoneString = "CANT_TURN_ON";

        public override async Task Execute()
        {
            LogManager.Instance.Write("(+)");

            // Only the exact result "CANT_TURN_ON" reports that the phone could not turn Wi-Fi on;
            // any other result, including null, uses the ordinary stop reason.
            if(Message.Result == CantTurnOnWiFiFromPhoneString)
            {
                await WiFiDirectConnector.Instance.Deinitialize(WiFiDirectDisconnectReason.FailedTurnOnWiFiFromPhone);
                // Returning here keeps Deinitialize from being called a second time with the other
                // reason.
                return;
            }

            await WiFiDirectConnector.Instance.Deinitialize(WiFiDirectDisconnectReason.WidiStopOwnerCommandReceived);
        }
    }
}
