/*
 * Long-press popup event with fixed id 9010 under screen SF_PC_101; it takes no arguments.
 */
namespace Quavilor.ValnoRia.Analytics.Events.LongPressDeleteMode
{
    public class LongPressPopupDeleteEventLog : LongPressDeleteModeEventLog
    {
        private const string LongPressPopupDeleteEventId = "9010";

        public LongPressPopupDeleteEventLog() : base(LongPressPopupDeleteEventId)
        {
        }
    }
}
