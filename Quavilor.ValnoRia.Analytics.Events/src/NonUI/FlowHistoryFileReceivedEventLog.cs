/*
 * File-received event with id 7070; result and file count are validated by
 * FlowHistoryFileEventLog.
 */
namespace Quavilor.ValnoRia.Analytics.Events.NonUI
{
    public class FlowHistoryFileReceivedEventLog : FlowHistoryFileEventLog
    {
        private const string FlowHistoryFileReceivedEventId = "7070";

        public FlowHistoryFileReceivedEventLog(int result, int fileCount) : base(FlowHistoryFileReceivedEventId, result, fileCount)
        {
        }
    }
}
