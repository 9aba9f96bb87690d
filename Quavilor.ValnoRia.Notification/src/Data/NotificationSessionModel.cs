/*
 * Pairs a device MAC address with a NotificationConnection that is opened against one fixed
 * service UUID.
 */
using Quavilor.ValnoRia.Notification.Connection;

namespace Quavilor.ValnoRia.Notification.Data
{
    public class NotificationSessionModel
    {
        private const string ServiceUuid = "B0D85563-4A77-495A-AF8D-87FB0FDA9FCF";

        public NotificationConnection Connection { get; set; }

        public string Mac { get; set; }

        /// <summary>
        /// Leaves Connection and Mac null. Callers must assign them before
        /// NotificationSessionInfo.GetNotificationSessionInfo reads model.Connection.
        /// </summary>
        public NotificationSessionModel()
        {
        }

        public NotificationSessionModel(string mac)
        {
            Connection = new NotificationConnection(ServiceUuid);
            Mac = mac;
        }
    }
}
