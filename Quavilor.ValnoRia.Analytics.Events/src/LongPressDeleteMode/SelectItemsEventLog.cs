/*
 * Records how many items were selected as the event value under id 9015; a count below zero
 * throws, while zero is accepted and sent as "0".
 */
using System;

namespace Quavilor.ValnoRia.Analytics.Events.LongPressDeleteMode
{
    public class SelectItemsEventLog : LongPressDeleteModeEventLog
    {
        private const string SelectAllButtonEventId = "9015";

        private const string ExceptionMessage = "An item's count cannot be less than zero.";

        public SelectItemsEventLog(int count) : base(SelectAllButtonEventId)
        {
            if (count < 0)
            {
                throw new ArgumentOutOfRangeException(count.ToString(), ExceptionMessage);
            }

            base.SetEventValue(count.ToString());
        }
    }
}
