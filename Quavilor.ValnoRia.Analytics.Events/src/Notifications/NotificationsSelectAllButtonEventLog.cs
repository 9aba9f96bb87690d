/*
 * Notifications delete-mode event with fixed id 9020, recorded under screen SF_PC_104 with no
 * extra data.
 */
namespace Quavilor.ValnoRia.Analytics.Events.Notifications
{
    public class NotificationsSelectAllButtonEventLog : NotificationsDeleteModeEventLog
    {
        private const string NotificationsSelectAllButtonEventId = "9020";

        public NotificationsSelectAllButtonEventLog() : base(NotificationsSelectAllButtonEventId)
        {
        }
    }
}
