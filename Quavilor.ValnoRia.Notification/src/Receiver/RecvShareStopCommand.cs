/*
 * Forwards a share stop to ShareManager, using the message's top-level Result as the stop reason
 * and awaiting the handling.
 */
using Quavilor.ValnoRia.Notification.Managers;
using Quavilor.Foundation.Diagnostics;
using System;
using System.Threading.Tasks;
using Quavilor.ValnoRia.Notification.DataContracts;

namespace Quavilor.ValnoRia.Notification.Receiver
{
    public class RecvShareStopCommand : RecvFlowCommand
    {
        public RecvShareStopCommand(FlowMessage message)
            : base(message)
        {
        }

        public async override Task Execute()
        {
            LogManager.Instance.Write();

            string reason = Message.Result;
            await ShareManager.Instance.WaitAndRunShareStopCommand(reason);
        }
    }
}
