/*
 * Sends a Widi start-member command with only the command name and an empty body.
 */
using Quavilor.ValnoRia.Notification.Data;

namespace Quavilor.ValnoRia.Notification.Sender
{
    public class SendWidiStartMemberCommand : SendFlowCommand
    {
        public SendWidiStartMemberCommand() 
            : base(ToMessageWithOnlyCommand(FlowCommandType.RecvWidiStartMemberCommand), "")
        {
        }
    }
}
