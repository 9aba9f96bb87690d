/*
 * Parameterless non-UI event with fixed id 7060 and no dimension or value of its own.
 */
namespace Quavilor.ValnoRia.Analytics.Events.NonUI
{
    public class FlowHistoryTextReceivedEventLog : NonUIEventLog
    {
        private const string FlowHistoryTextReceivedEventId = "7060";

        public FlowHistoryTextReceivedEventLog() : base(FlowHistoryTextReceivedEventId)
        {
        }
    }
}
