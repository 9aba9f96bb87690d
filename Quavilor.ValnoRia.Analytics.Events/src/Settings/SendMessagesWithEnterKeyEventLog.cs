/*
 * Settings event 9033 that records the send-with-Enter setting: Off (0) and On (1) are the only
 * accepted values, anything else throws before the dimension is set, and the value is stored as
 * text under "Send Messages With Enter Key Status", so On yields "1".
 */
using System;
using QuavilorAnalyticsCommon.Domain.Entities;

namespace Quavilor.ValnoRia.Analytics.Events.Settings
{
    public class SendMessagesWithEnterKeyEventLog : SettingsEventLog
    {
        public const string SendMessagesWithEnterKeyStatusKey = "Send Messages With Enter Key Status";
        public const int Off = 0;
        public const int On = 1;

        private const string SendMessagesWithEnterKeyEventId = "9033";
        private const string ExceptionMessage = "The status value must be 0 or 1.";

        public SendMessagesWithEnterKeyEventLog(int status) : base(SendMessagesWithEnterKeyEventId)
        {
            if (OutOfRange(status))
            {
                throw new ArgumentOutOfRangeException(status.ToString(), ExceptionMessage);
            }

            base.SetCustomDimension(new CustomDimension().AddEntry(SendMessagesWithEnterKeyStatusKey, status.ToString()));
        }

        private bool OutOfRange(int status)
        {
            return (status != Off && status != On);
        }
    }
}
