/*
 * Fixes screen SF_PC_103 for notifications-screen events; subclasses pass only their event id.
 */
namespace Quavilor.ValnoRia.Analytics.Events.Notifications
{
    public abstract class NotificationsEventLog : ValnoRiaEventLog
    {
        private const string NotificationsEventScreenId = "SF_PC_103";

        protected NotificationsEventLog(string eventId) : base(eventId, NotificationsEventScreenId)
        {
        }
    }
}
