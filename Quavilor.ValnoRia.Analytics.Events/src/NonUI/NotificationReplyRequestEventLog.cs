/*
 * Parameterless non-UI event with fixed id 7051 and no dimension or value of its own.
 */
namespace Quavilor.ValnoRia.Analytics.Events.NonUI
{
    public class NotificationReplyRequestEventLog : NonUIEventLog
    {
        private const string NotificationReplyRequestEventId = "7051";

        public NotificationReplyRequestEventLog() : base(NotificationReplyRequestEventId)
        { 
        }
    }
}
