/*
 * Sends a reply to a phone notification and logs around the send. The constructor builds the reply
 * body from the reply message and the given ticks. Ready logs the ticks, and Finish records an
 * analytics event tagged with the authenticated device's type.
 */
using System.Threading.Tasks;
using Quavilor.Foundation.Diagnostics;
using Quavilor.ValnoRia.Analytics;
using Quavilor.ValnoRia.Analytics.Events;
using Quavilor.ValnoRia.Analytics.Events.NonUI;
using Quavilor.ValnoRia.Notification.Data;
using Quavilor.ValnoRia.Notification.DataContracts;
using Quavilor.ValnoRia.Notification.Managers;
using Quavilor.ValnoRia.Settings.Authentication;

namespace Quavilor.ValnoRia.Notification.Sender
{
    public class SendNotificationCommand : SendFlowCommand
    {
        /// <summary>
        /// Kept only so Ready can log the same value that went into the body.
        /// </summary>
        private long ticks;

        public SendNotificationCommand(NotificationReplyMessage notificationReplyMessage, long ticks = 0)
            : base(ToReplyJsonString(notificationReplyMessage, ticks), "")
        {
            this.ticks = ticks;
        }

        private static FlowMessage ToReplyJsonString(NotificationReplyMessage notificationReplyMessage, long ticks)
        {
            return new FlowMessage
            {
                Cmd = FlowCommandType.RecvReplyCommand.ToString(),
                Body = GetReplyFlowMessageBody(notificationReplyMessage, ticks)
            };
        }

        /// <summary>
        /// The flow key is looked up by the reply's Tag through FlowKeyManager. Every carriage
        /// return in Content becomes a line feed, so "a\r\nb" is sent as "a\n\nb"; a null Content
        /// throws.
        /// </summary>
        private static FlowMessageBody GetReplyFlowMessageBody(NotificationReplyMessage notificationReplyMessage, long ticks)
        {
            return new FlowMessageBody
            {
                Notification = new NotificationDataContract
                {
                    PackageName = notificationReplyMessage.PackageName,
                    FlowKey = FlowKeyManager.Instance.GetFlowKey(notificationReplyMessage.Tag),
                    Text = notificationReplyMessage.Content.Replace("\r", "\n"),
                    PhoneNumber = notificationReplyMessage.PhoneNumber,
                    MsgId = notificationReplyMessage.MsgId,
                    Ticks= ticks,
                    Group = notificationReplyMessage.Group,
                    Tag = notificationReplyMessage.Tag
                }
            };
        }

        public async override Task Ready()
        {
            LogSend(ticks);
        }

        public async override Task Finish()
        {
            LogNotificationReplyRequestEvent();
        }

        private static void LogSend(long ticks)
        {
            LogManager.Instance.WriteMessage("[NotificationCommand] Send");
            LogManager.Instance.WriteMessage("  └ Ticks: " + ticks);
        }

        /// <summary>
        /// Requires an authenticated device, whose DeviceType is cast to int as the connection
        /// type; a null AuthenticatedDevice throws here.
        /// </summary>
        private static void LogNotificationReplyRequestEvent()
        {
            var eventLog = new NotificationReplyRequestEventLog();

            eventLog.AddConnectionType((int)AuthenticationLocalSettings.AuthenticatedDevice.DeviceType);
            ValnoRiaAnalytics.Log(eventLog);
        }
    }
}
