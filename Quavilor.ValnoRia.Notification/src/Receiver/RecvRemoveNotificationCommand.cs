/*
 * Asks the notification service to remove a notification by passing a NotificationData that
 * carries only the Removed category and the ticks from the message, after logging those ticks.
 */
using Quavilor.ValnoRia.Notification.Data;
using Quavilor.ValnoRia.Notification.DataContracts;
using Quavilor.ValnoRia.Notification.Managers;
using Quavilor.Foundation.Diagnostics;
using System.Threading.Tasks;

namespace Quavilor.ValnoRia.Notification.Receiver
{
    public class RecvRemoveNotificationCommand : RecvFlowCommand
    {
        public RecvRemoveNotificationCommand(FlowMessage message)
            : base(message)
        {
        }

        public async override Task Execute()
        {
            LogStartMessage();
            NotificationDataContract notiData = Message.Body.Notification;
            NotificationData notiModel = new NotificationData();
            notiModel.NotiCategory = NotificationCategory.Removed;
            // Ticks is the only value taken from the message, and every other field keeps its
            // default.
            notiModel.Ticks = notiData.Ticks;

            LogBodyMessage(notiModel);
            LogEndMessage();
            await AppServiceManager.RunNotificationService(notiModel);
        }

        #region private functions
        private void LogBodyMessage(NotificationData notiData)
        {
            LogManager.Instance.WriteMessage(" ** BODY(RemoveNotification):");
            LogManager.Instance.WriteMessage(string.Format("   └ Ticks - {0}",notiData.Ticks));
        }
        #endregion
    }
}
