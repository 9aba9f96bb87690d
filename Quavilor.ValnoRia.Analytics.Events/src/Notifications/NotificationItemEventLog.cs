/*
 * Parameterless notifications-screen event with fixed id 9018, recorded under screen SF_PC_103
 * with no data.
 */
namespace Quavilor.ValnoRia.Analytics.Events.Notifications
{
    public class NotificationItemEventLog : NotificationsEventLog
    {
        private const string NotificationItemEventId = "9018";

        public NotificationItemEventLog() : base(NotificationItemEventId)
        {
        }
    }
}
