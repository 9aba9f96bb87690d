/*
 * Turns a received alarm message into notification data and hands it to the app service. Execute
 * logs the start, builds the data, logs its body and end, then awaits
 * AppServiceManager.RunNotificationService.
 */
using System.Threading.Tasks;
using Quavilor.Foundation.Diagnostics;
using Quavilor.ValnoRia.Notification.Configuration;
using Quavilor.ValnoRia.Notification.Data;
using Quavilor.ValnoRia.Notification.DataContracts;
using Quavilor.ValnoRia.Notification.Managers;

namespace Quavilor.ValnoRia.Notification.Receiver
{
    public class RecvAlarmCommand : RecvFlowCommand
    {
        private static readonly string AlarmString = "Alarm";
        private static readonly string AlertStatus = "Alert";

        public RecvAlarmCommand(FlowMessage message) 
            : base(message)
        {
        }

        public async override Task Execute()
        {
            LogStartMessage();
            var notiData = GetAlarmNotificationData();
            LogBodyMessage(notiData);
            LogEndMessage();
            await AppServiceManager.RunNotificationService(notiData);
        }

        /// <summary>
        /// Expects Message.Body.Alarm to be present; a null alarm throws on the first field read.
        /// Content is the time, followed by a space and the date when a date is given, so "07:30"
        /// and "Mon" give "07:30 Mon". Title stays empty unless the alarm has a name.
        /// </summary>
        private NotificationData GetAlarmNotificationData()
        {
            AlarmDataContract am = Message.Body.Alarm;

            // IsRemovedFromPhone is true for any status other than the exact, case-sensitive
            // "Alert", null included.
            var notiData = new NotificationData()
            {
                NotiCategory = NotificationCategory.Alarm,
                Title = "",
                Content = am.Time,
                Group = AlarmString,
                Tag = AlarmString,
                IsRemovedFromPhone = am.Status != AlertStatus,
                IsSnoozeEnabled = am.IsSnoozeEnabled
            };

            if (!string.IsNullOrEmpty(am.Name))
            {
                notiData.Title = am.Name;
            }

            notiData.Content = am.Time;
            if(!string.IsNullOrEmpty(am.Date))
            {
                notiData.Content = notiData.Content + " " + am.Date;
            }

            // In do-not-disturb mode the toast is marked as a ghost toast; otherwise the flag
            // keeps its default.
            if (NotificationLocalSettings.DoNotDisturbMode)
                notiData.IsGhostToast = true;

            return notiData;
        }

        private void LogBodyMessage(NotificationData notiData)
        {
            LogManager.Instance.WriteMessage(" └ BODY(Alarm):");
            LogAlarmCallBodyMessage(notiData);
        }
    }
}
