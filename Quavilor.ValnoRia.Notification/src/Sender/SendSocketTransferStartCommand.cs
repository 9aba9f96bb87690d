/*
 * Sends a socket-transfer-start command naming the share, an offset to start from and the count of
 * transfers remaining.
 */
using Quavilor.ValnoRia.Notification.Data;
using Quavilor.ValnoRia.Notification.DataContracts;

namespace Quavilor.ValnoRia.Notification.Sender
{
    public class SendSocketTransferStartCommand : SendFlowCommand
    {
        public SendSocketTransferStartCommand(string shareId, long offset, int remainCount)
            :base(ToSocketTransferStartMessage(shareId, offset, remainCount))
        {
        }

        private static FlowMessage ToSocketTransferStartMessage(string shareId, long offset, int remainCount)
        {
            return new FlowMessage
            {
                Cmd = FlowCommandType.RecvSocketTransferStartCommand.ToString(),
                Body = GetSocketTransferStartFlowMessageBody(shareId, offset, remainCount)
            };
        }

        /// <summary>
        /// Values pass through unchanged; the offset is a long, so it can exceed the int range used
        /// for remainCount.
        /// </summary>
        private static FlowMessageBody GetSocketTransferStartFlowMessageBody(string shareId, long offset, int remainCount)
        {
            return new FlowMessageBody
            {
                SocketTransferStart = new TransferStartDataContract
                {
                    ShareId = shareId,
                    Offset = offset,
                    RemainCount = remainCount
                }
            };
        }
    }
}
