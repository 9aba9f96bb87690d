/*
 * Records the number of selected notifications as the event value under id 9022 and screen
 * SF_PC_104; negative counts throw, and zero is accepted and sent as "0".
 */
using System;

namespace Quavilor.ValnoRia.Analytics.Events.Notifications
{
    public class NotificationsSelectItemsEventLog : NotificationsDeleteModeEventLog
    {
        private const string NotificationsSelectItemsEventId = "9022";

        private const string ExceptionMessage = "An item's count cannot be less than zero.";

        public NotificationsSelectItemsEventLog(int count) : base(NotificationsSelectItemsEventId)
        {
            if (count < 0)
            {
                throw new ArgumentOutOfRangeException(count.ToString(), ExceptionMessage);
            }

            base.SetEventValue(count.ToString());
        }
    }
}
