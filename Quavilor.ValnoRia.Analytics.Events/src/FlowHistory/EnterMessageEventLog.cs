/*
 * Parameterless flow-history event with fixed id 9004; it adds no dimension or value.
 */
namespace Quavilor.ValnoRia.Analytics.Events.FlowHistory
{
    public class EnterMessageEventLog : FlowHistoryEventLog
    {
        private const string EnterMessageEventId = "9004";

        public EnterMessageEventLog() : base(EnterMessageEventId)
        {
        }
    }
}
