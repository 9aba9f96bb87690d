/*
 * Sends a phone-to-PC transfer test command carrying the file type as its Result text.
 */
using Quavilor.ValnoRia.Notification.Data;

namespace Quavilor.ValnoRia.Notification.Sender
{
    public class SendTransferPhoneToPCTestCommand : SendFlowCommand
    {
        public SendTransferPhoneToPCTestCommand(string fileType)
            :base(ToMessageWithResult(FlowCommandType.RecvTransferPhoneToPCTestCommand, fileType))
        {
        }
    }
}
