/*
 * Non-UI event 7112 that sends the usage time in minutes as its event value; negative times throw,
 * zero is allowed and sent as "0", and 45 minutes becomes "45".
 */
using System;

namespace Quavilor.ValnoRia.Analytics.Events.NonUI
{
    public class SmartViewCloseEventLog : NonUIEventLog
    {
        private const string SmartViewCloseEventId = "7112";
        private const string ExceptionMessage = "Usage time cannot be negative.";

        public SmartViewCloseEventLog(int usageTimeInMinutes) : base(SmartViewCloseEventId)
        {
            if (UsageTimeOutOfRange(usageTimeInMinutes))
            {
                throw new ArgumentOutOfRangeException(usageTimeInMinutes.ToString(), ExceptionMessage);
            }

            base.SetEventValue(usageTimeInMinutes.ToString());
        }

        private bool UsageTimeOutOfRange(int usageTimeInMinutes)
        {
            return (usageTimeInMinutes < 0);
        }
    }
}
