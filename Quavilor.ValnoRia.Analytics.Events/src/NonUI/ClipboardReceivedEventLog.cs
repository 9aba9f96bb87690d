/*
 * Non-UI event with fixed id 7120; connection details can be added afterwards through the
 * NonUIEventLog builders.
 */
namespace Quavilor.ValnoRia.Analytics.Events.NonUI
{
    public class ClipboardReceivedEventLog : NonUIEventLog
    {
        private const string ClipboardReceivedEventId = "7120";

        public ClipboardReceivedEventLog() : base(ClipboardReceivedEventId)
        {
        }
    }
}
