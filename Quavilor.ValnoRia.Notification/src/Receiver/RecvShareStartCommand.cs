/*
 * Logs and forwards the list of share contents in the message body to ShareManager's share-start
 * handling, awaiting it so Execute finishes only when that handling does.
 */
using Quavilor.ValnoRia.Notification.Managers;
using Quavilor.Foundation.Diagnostics;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Quavilor.ValnoRia.Notification.DataContracts;

namespace Quavilor.ValnoRia.Notification.Receiver
{
    public class RecvShareStartCommand : RecvFlowCommand
    {
        public RecvShareStartCommand(FlowMessage message)
            : base(message)
        {
        }

        public async override Task Execute()
        {
            LogManager.Instance.Write();
            List<ShareContentsDataContract> shareContentsList = Message.Body.ShareContentsList;
            await ShareManager.Instance.WaitAndRunShareStartCommand(shareContentsList);
        }
    }
}
