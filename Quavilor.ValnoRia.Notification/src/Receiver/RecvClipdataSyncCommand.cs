/*
 * Handles a clipboard sync message by logging the call and passing the clipboard part of the
 * message body to ClipboardManager, awaiting it so Execute completes only after the received data
 * is processed.
 */
using Quavilor.Foundation.Diagnostics;
using Quavilor.ValnoRia.Notification.DataContracts;
using Quavilor.ValnoRia.Notification.Managers;
using System.Threading.Tasks;

namespace Quavilor.ValnoRia.Notification.Receiver
{
    public class RecvClipdataSyncCommand : RecvFlowCommand
    {
        public RecvClipdataSyncCommand(FlowMessage message)
            : base(message)
        {
        }

        public async override Task Execute()
        {
            LogManager.Instance.Write();
            ClipboardSyncDataContract clipboardMsgCon = Message.Body.Clipboard;
            await ClipboardManager.Instance.ProcessReceiveClipboardData(clipboardMsgCon);
        }
    }
}
