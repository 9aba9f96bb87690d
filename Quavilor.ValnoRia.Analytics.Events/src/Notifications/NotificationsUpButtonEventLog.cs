/*
 * Parameterless notifications-screen event with fixed id 9017 under screen SF_PC_103 and no data.
 */
namespace Quavilor.ValnoRia.Analytics.Events.Notifications
{
    public class NotificationsUpButtonEventLog : NotificationsEventLog
    {
        private const string NotificationsUpButtonEventId = "9017";

        public NotificationsUpButtonEventLog() : base(NotificationsUpButtonEventId)
        {
        }
    }
}
