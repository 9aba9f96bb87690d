/*
 * Sends an alarm reply by wrapping the given result string in a RecvAlarmCommand flow message.
 */
using Quavilor.ValnoRia.Notification.Data;

namespace Quavilor.ValnoRia.Notification.Sender
{
    public class SendAlarmCommand : SendFlowCommand
    {
        public SendAlarmCommand(string result) : base(ToMessageWithResult(FlowCommandType.RecvAlarmCommand, result))
        {
        }
    }
}
