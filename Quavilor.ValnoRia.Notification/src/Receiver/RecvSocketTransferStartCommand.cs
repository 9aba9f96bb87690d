/*
 * Tells ShareManager that a socket transfer is ready to begin, passing the share id, offset and
 * remaining count from the message; the call is made without await.
 */
using Quavilor.ValnoRia.Notification.DataContracts;
using Quavilor.ValnoRia.Notification.Managers;
using System.Threading.Tasks;

namespace Quavilor.ValnoRia.Notification.Receiver
{
    public class RecvSocketTransferStartCommand : RecvFlowCommand
    {
        public RecvSocketTransferStartCommand(FlowMessage message)
            : base(message)
        {
        }

        public async override Task Execute()
        {
            TransferStartDataContract msgCont = Message.Body.SocketTransferStart;
            ShareManager.Instance.HandleReadyToTransferFile(msgCont.ShareId, msgCont.Offset, msgCont.RemainCount);
        }
    }
}
