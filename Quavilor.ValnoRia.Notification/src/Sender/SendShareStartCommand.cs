/*
 * Sends a share-start command whose body carries the given list of share contents.
 */
using System.Collections.Generic;
using Quavilor.ValnoRia.Notification.Data;
using Quavilor.ValnoRia.Notification.DataContracts;

namespace Quavilor.ValnoRia.Notification.Sender
{
    public class SendShareStartCommand : SendFlowCommand
    {
        public SendShareStartCommand(List<ShareContentsDataContract> shareContentsList)
            : base(ToShareStartMessage(shareContentsList), "")
        {
        }

        private static FlowMessage ToShareStartMessage(List<ShareContentsDataContract> shareContentsList)
        {
            return new FlowMessage
            {
                Cmd = FlowCommandType.RecvShareStartCommand.ToString(),
                Body = GetShareStartFlowMessageBody(shareContentsList)
            };
        }

        /// <summary>
        /// The list is serialized when the command is built, so later changes to it do not alter
        /// JsonString; a null list is stored as null.
        /// </summary>
        private static FlowMessageBody GetShareStartFlowMessageBody(List<ShareContentsDataContract> shareContentsList)
        {
            return new FlowMessageBody
            {
                ShareContentsList = shareContentsList
            };
        }
    }
}
