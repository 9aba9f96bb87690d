/*
 * Parameterless non-UI event with fixed id 7110 and no data of its own.
 */
namespace Quavilor.ValnoRia.Analytics.Events.NonUI
{
    public class SmartViewTurnOnEventLog : NonUIEventLog
    {
        private const string SmartViewTurnOnEventId = "7110";

        public SmartViewTurnOnEventLog() : base(SmartViewTurnOnEventId)
        {
        }
    }
}
