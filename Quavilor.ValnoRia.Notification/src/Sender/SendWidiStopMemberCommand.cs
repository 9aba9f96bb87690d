/*
 * Sends a Widi stop-member command with only the command name and an empty body.
 */
using Quavilor.ValnoRia.Notification.Data;

namespace Quavilor.ValnoRia.Notification.Sender
{
    public class SendWidiStopMemberCommand : SendFlowCommand
    {
        public SendWidiStopMemberCommand()
            : base(ToMessageWithOnlyCommand(FlowCommandType.RecvWidiStopMemberCommand), "")
        {
        }
    }
}
