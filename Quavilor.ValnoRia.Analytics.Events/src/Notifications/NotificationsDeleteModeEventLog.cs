/*
 * Fixes screen SF_PC_104 for notifications delete-mode events, separate from the notifications
 * screen SF_PC_103; subclasses pass only an id.
 */
namespace Quavilor.ValnoRia.Analytics.Events.Notifications
{
    public abstract class NotificationsDeleteModeEventLog : ValnoRiaEventLog
    {
        private const string NotificationsDeleteModeEventScreenId = "SF_PC_104";

        protected NotificationsDeleteModeEventLog(string eventId) : base(eventId, NotificationsDeleteModeEventScreenId)
        {
        }
    }
}
