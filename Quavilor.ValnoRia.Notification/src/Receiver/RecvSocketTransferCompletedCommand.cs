/*
 * Reports the end of a socket transfer to ShareManager, choosing the text-or-URL path or the file
 * path by the remaining count and passing on the success flag and share id.
 */
using Quavilor.ValnoRia.Notification.DataContracts;
using Quavilor.ValnoRia.Notification.Managers;
using System.Threading.Tasks;

namespace Quavilor.ValnoRia.Notification.Receiver
{
    public class RecvSocketTransferCompletedCommand : RecvFlowCommand
    {
        public RecvSocketTransferCompletedCommand(FlowMessage message)
            : base(message)
        {
        }

        public async override Task Execute()
        {
            TransferCompletedDataContract msgCont = Message.Body.SocketTransferCompleted;
            // A negative RemainCount marks a text or URL transfer, while zero and above go to the
            // file handler, e.g. RemainCount 2 is passed on as 2.
            if (msgCont.RemainCount < 0)
            {
                // text or url
                await ShareManager.Instance.HandleTextUrlTransferCompleted(msgCont.IsSuccess, msgCont.ShareId);
            }
            else
            {
                await ShareManager.Instance.HandleFileTransferCompleted(msgCont.IsSuccess, msgCont.ShareId, msgCont.IsSend, msgCont.RemainCount);
            }
        }
    }
}
