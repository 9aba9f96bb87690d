/*
 * Posts a phone notification on this side. The notification part of the body is converted into
 * NotificationData, and its loggable fields are written between the start and end log lines. An
 * analytics event is then recorded, and the data is handed to RunNotificationService. The field
 * logging leaves out null values and the Title, Content, PhoneNumber and AppDisplayName
 * properties.
 */
using Quavilor.ValnoRia.Analytics;
using Quavilor.ValnoRia.Analytics.Events.NonUI;
using Quavilor.ValnoRia.Notification.Data;
using Quavilor.ValnoRia.Notification.DataContracts;
using Quavilor.ValnoRia.Notification.DataConverter;
using Quavilor.ValnoRia.Notification.Managers;
using Quavilor.ValnoRia.Settings.Authentication;
using Quavilor.ValnoRia.Settings.Security;
using Quavilor.Security;
using Quavilor.Foundation.Diagnostics;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;

namespace Quavilor.ValnoRia.Notification.Receiver
{
    public class RecvNotificationCommand : RecvFlowCommand
    {
        public RecvNotificationCommand(FlowMessage message)
            : base(message)
        {
        }

        public async override Task Execute()
        {
            NotificationDataContract notiDataContract = Message.Body.Notification;
            LogStartMessage();
            NotificationData notiData = ValnoRiaDataConverter.Create(notiDataContract).GetData();
            LogBodyMessage(notiData);
            LogEndMessage();
            LogNotificationPostedEvent(notiData);
            await AppServiceManager.RunNotificationService(notiData);
        }

        #region private functions
        private void LogBodyMessage(NotificationData notiData)
        {
            if (notiData == null)
            {
                return;
            }

            Dictionary<string, object> dict = new Dictionary<string, object>();

            LogManager.Instance.WriteMessage(" ** BODY(Notification):");
            // Reflection over the public properties means a property added to NotificationData is
            // logged automatically unless IsMemberAllowedToLog excludes it.
            System.Collections.Generic.IEnumerable<PropertyInfo> props = notiData.GetType().GetProperties();

            foreach (PropertyInfo member in props)
            {
                object val = member.GetValue(notiData, null);
                if (val != null && IsMemberAllowedToLog(member))
                {
                    dict.Add(member.Name, val);
                }
            }

            LogManager.Instance.WriteNotificationCommand(dict);
        }

        private bool IsMemberAllowedToLog(PropertyInfo member)
        {
            // Exact, case-sensitive name checks, so renaming one of these properties would put it
            // into the log.
            return member.Name != "Title"
                && member.Name != "Content"
                && member.Name != "PhoneNumber"
                && member.Name != "AppDisplayName";
        }

        private void LogNotificationPostedEvent(NotificationData notiData)
        {
            if (notiData == null)
            {
                return;
            }

            // The event receives 0 for a chat notification and 1 for any other.
            int isMessage = notiData.IsChat ? 0 : 1;

            ValnoRiaAnalytics.Log(new NotificationPostedEventLog(isMessage).AddConnectionType(
                (int)AuthenticationLocalSettings.AuthenticatedDevice.DeviceType));
        }
        #endregion
    }
}
