/*
 * Sends a remove-notification command, either for one key or, when the key is null, as a bare
 * command with an empty body.
 */
using Quavilor.ValnoRia.Notification.Data;
using Quavilor.ValnoRia.Notification.DataContracts;

namespace Quavilor.ValnoRia.Notification.Sender
{
    public class SendRemoveNotificationCommand : SendFlowCommand
    {
        public SendRemoveNotificationCommand(string key)
            : base(ToRemoveNotificationMessage(key), "")
        {
        }

        private static FlowMessage ToRemoveNotificationMessage(string key)
        {
            // Only null selects the bare message; an empty string is still sent as a Key value.
            if (key == null)
                return ToRemoveAllMessage();

            return ToRemoveMessage(key);
        }

        private static FlowMessage ToRemoveMessage(string key)
        {
            return new FlowMessage
            {
                Cmd = FlowCommandType.RecvRemoveNotificationCommand.ToString(),
                Body = GetRemoveFlowMessageBody(key)
            };
        }

        private static FlowMessageBody GetRemoveFlowMessageBody(string key)
        {
            return new FlowMessageBody
            {
                Notification = new NotificationDataContract
                {
                    Key = key
                }
            };
        }

        /// <summary>
        /// The body has no Notification section, unlike the single-key form.
        /// </summary>
        private static FlowMessage ToRemoveAllMessage()
        {
            return SendFlowCommand.ToMessageWithOnlyCommand(FlowCommandType.RecvRemoveNotificationCommand);
        }
    }
}
