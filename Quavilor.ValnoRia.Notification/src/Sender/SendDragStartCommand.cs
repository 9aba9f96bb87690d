/*
 * Builds a RecvDragStartCommand flow message whose body holds the dragged files in a
 * DragStartDataContract, ready for a FlowMessageSender.
 */
using Quavilor.Foundation.Diagnostics;
using Quavilor.ValnoRia.Notification.Data;
using Quavilor.ValnoRia.Notification.DataContracts;
using System.Collections.Generic;

namespace Quavilor.ValnoRia.Notification.Sender
{
    public class SendDragStartCommand : SendFlowCommand
    {
        public SendDragStartCommand(List<FileDataContract> fileList) : base(ToDragStartMessage(fileList))
        {

        }

        private static FlowMessage ToDragStartMessage(List<FileDataContract> fileList)
        {
            LogManager.Instance.Write("(+)", "ToDragStartMessage");
            return new FlowMessage()
            {
                Cmd = FlowCommandType.RecvDragStartCommand.ToString(),
                Body = GetDragStartFlowMessageBody(fileList),
            };
        }

        /// <summary>
        /// The given list reference is stored as is. A null list stays null rather than becoming an
        /// empty list.
        /// </summary>
        private static FlowMessageBody GetDragStartFlowMessageBody(List<FileDataContract> fileList)
        {
            return new FlowMessageBody()
            {
                DragStart = new DragStartDataContract()
                {
                    FileList = fileList
                }
            };
        }
    }
}
