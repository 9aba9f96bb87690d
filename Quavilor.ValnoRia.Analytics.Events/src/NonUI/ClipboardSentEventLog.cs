/*
 * Non-UI event with fixed id 7121, open to the NonUIEventLog connection builders.
 */
namespace Quavilor.ValnoRia.Analytics.Events.NonUI
{
    public class ClipboardSentEventLog : NonUIEventLog
    {
        private const string ClipboardSentEventId = "7121";

        public ClipboardSentEventLog() : base(ClipboardSentEventId)
        {
        }
    }
}
