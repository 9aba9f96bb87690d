/*
 * Passes the mirroring info from the message body to AppServiceManager.OnMirroringServerOpened
 * after logging, and Execute returns as soon as that call does.
 */
using Quavilor.ValnoRia.Notification.Data;
using Quavilor.ValnoRia.Notification.DataContracts;
using Quavilor.ValnoRia.Notification.Managers;
using Quavilor.Foundation.Diagnostics;
using System.Threading.Tasks;

namespace Quavilor.ValnoRia.Notification.Receiver
{
    public class RecvMirroringControlCommand : RecvFlowCommand
    {
        public RecvMirroringControlCommand(FlowMessage message)
            : base(message)
        {
        }

        public async override Task Execute()
        {
            LogManager.Instance.Write();
            AppServiceManager.OnMirroringServerOpened(Message.Body.MirroringInfo);
        }
    }
}
