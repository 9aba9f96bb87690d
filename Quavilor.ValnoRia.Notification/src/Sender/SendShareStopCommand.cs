/*
 * Sends a share-stop command with the share ID as its Result.
 */
using Quavilor.ValnoRia.Notification.Data;
using Quavilor.ValnoRia.Notification.DataContracts;

namespace Quavilor.ValnoRia.Notification.Sender
{
    public class SendShareStopCommand : SendFlowCommand
    {
        public SendShareStopCommand(string shareId)
            : base(ToMessageWithResult(FlowCommandType.RecvShareStopCommand, GetShareStopResult(shareId)), "")
        {
        }

        /// <summary>
        /// Null and empty IDs both become an empty string.
        /// </summary>
        private static string GetShareStopResult(string shareId)
        {
            return string.IsNullOrEmpty(shareId) ? string.Empty : shareId;
        }
    }
}
