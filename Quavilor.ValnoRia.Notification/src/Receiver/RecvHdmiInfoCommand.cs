/*
 * Updates the HDMI connection flag from the phone's message and refreshes the session info; a
 * message without an HDMI section is logged and otherwise ignored, and the previous flag stays in
 * place.
 */
using Quavilor.Foundation.Diagnostics;
using Quavilor.ValnoRia.Notification.DataContracts;
using Quavilor.ValnoRia.Notification.Managers;
using System.Threading.Tasks;

namespace Quavilor.ValnoRia.Notification.Receiver
{
    public class RecvHdmiInfoCommand : RecvFlowCommand
    {
        public RecvHdmiInfoCommand(FlowMessage message)
            : base(message)
        {
        }

        public override async Task Execute()
        {
            LogManager.Instance.Write();

            if (Message.Body == null || Message.Body.Hdmi == null)
            {
                return;
            }

            MirroringManager.Instance.IsHdmiConnected = Message.Body.Hdmi.IsConnected;
            FlowSessionManager.Instance.UpdateNotificationSessionInfos();
        }
    }
}
