/*
 * Long-press popup event with fixed id 9011 under screen SF_PC_101; it takes no arguments.
 */
namespace Quavilor.ValnoRia.Analytics.Events.LongPressDeleteMode
{
    public class LongPressPopupCopyTextEventLog : LongPressDeleteModeEventLog
    {
        private const string LongPressPopupCopyTextEventId = "9011";

        public LongPressPopupCopyTextEventLog() : base(LongPressPopupCopyTextEventId)
        {
        }
    }
}
