/*
 * Notifications delete-mode event with fixed id 9019, recorded under screen SF_PC_104 with no
 * extra data.
 */
namespace Quavilor.ValnoRia.Analytics.Events.Notifications
{
    public class NotificationsDeleteButtonEventLog : NotificationsDeleteModeEventLog
    {
        private const string NotificationsDeleteButtonEventId = "9019";

        public NotificationsDeleteButtonEventLog() : base(NotificationsDeleteButtonEventId)
        {
        }
    }
}
