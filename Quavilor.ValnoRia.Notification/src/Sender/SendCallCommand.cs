/*
 * Sends a call reply by wrapping the given result string in a RecvCallCommand flow message for the
 * sender.
 */
using Quavilor.Foundation.Diagnostics;
using Quavilor.ValnoRia.Notification.Data;

namespace Quavilor.ValnoRia.Notification.Sender
{
    public class SendCallCommand : SendFlowCommand
    {
        public SendCallCommand(string result) : base(ToMessageWithResult(FlowCommandType.RecvCallCommand, result))
        {
        }
    }
}
