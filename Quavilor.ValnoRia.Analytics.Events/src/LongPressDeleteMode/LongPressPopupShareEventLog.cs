/*
 * Long-press popup event with fixed id 9012 under screen SF_PC_101; it takes no arguments.
 */
namespace Quavilor.ValnoRia.Analytics.Events.LongPressDeleteMode
{
    public class LongPressPopupShareEventLog : LongPressDeleteModeEventLog
    {
        private const string LongPressPopupShareEventId = "9012";

        public LongPressPopupShareEventLog() : base(LongPressPopupShareEventId)
        {
        }
    }
}
