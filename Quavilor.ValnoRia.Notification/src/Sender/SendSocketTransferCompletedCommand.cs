/*
 * Sends a socket-transfer-completed command reporting success, the share ID, the direction and how
 * many transfers remain.
 */
using Quavilor.ValnoRia.Notification.Data;
using Quavilor.ValnoRia.Notification.DataContracts;

namespace Quavilor.ValnoRia.Notification.Sender
{
    public class SendSocketTransferCompletedCommand : SendFlowCommand
    {
        /// <summary>
        /// The single-argument base call uses the message constructor's default, so Mac is empty.
        /// </summary>
        public SendSocketTransferCompletedCommand(bool isSuccess, string shareId, bool isSend, int remainCount)
            : base(ToSocketTransferCompletedMessage(isSuccess, shareId, isSend, remainCount))
        {
        }

        private static FlowMessage ToSocketTransferCompletedMessage(bool isSuccess, string shareId, bool isSend, int remainCount)
        {
            return new FlowMessage
            {
                Cmd = FlowCommandType.RecvSocketTransferCompletedCommand.ToString(),
                Body = GetSocketTransferCompletedFlowMessageBody(isSuccess, shareId, isSend, remainCount)
            };
        }

        /// <summary>
        /// All four values are copied into the body unchanged, with no checks on shareId or
        /// remainCount.
        /// </summary>
        private static FlowMessageBody GetSocketTransferCompletedFlowMessageBody(bool isSuccess, string shareId, bool isSend, int remainCount)
        {
            return new FlowMessageBody
            {
                SocketTransferCompleted = new TransferCompletedDataContract
                {
                    IsSuccess = isSuccess,
                    ShareId = shareId,
                    IsSend = isSend,
                    RemainCount = remainCount
                }
            };
        }
    }
}
