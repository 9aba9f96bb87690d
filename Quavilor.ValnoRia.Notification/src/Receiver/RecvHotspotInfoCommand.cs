/*
 * Applies the hotspot status and support flag reported by the phone to HotspotControlManager and
 * then refreshes the session info; without a hotspot section in the body nothing changes beyond
 * the log line.
 */
using Quavilor.Foundation.Diagnostics;
using Quavilor.ValnoRia.Notification.DataContracts;
using Quavilor.ValnoRia.Notification.Managers;
using System.Threading.Tasks;

namespace Quavilor.ValnoRia.Notification.Receiver
{
    public class RecvHotspotInfoCommand : RecvFlowCommand
    {
        public RecvHotspotInfoCommand(FlowMessage message)
            : base(message)
        {
        }

        public override async Task Execute()
        {

            LogManager.Instance.Write();

            if (Message.Body == null || Message.Body.Hotspot == null)
            {
                return;
            }

            HotspotControlManager.Instance.SetStatus(Message.Body.Hotspot.HotspotStatus, Message.Body.Hotspot.HotspotSupport);
            FlowSessionManager.Instance.UpdateNotificationSessionInfos();
        }
    }
}
