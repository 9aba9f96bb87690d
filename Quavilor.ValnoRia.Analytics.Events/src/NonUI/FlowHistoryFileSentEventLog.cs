/*
 * File-sent event with id 7080; result and file count are validated by FlowHistoryFileEventLog.
 */
namespace Quavilor.ValnoRia.Analytics.Events.NonUI
{
    public class FlowHistoryFileSentEventLog : FlowHistoryFileEventLog
    {
        private const string FlowHistoryFileSentEventId = "7080";

        public FlowHistoryFileSentEventLog(int result, int fileCount) : base(FlowHistoryFileSentEventId, result, fileCount)
        {
        }
    }
}
