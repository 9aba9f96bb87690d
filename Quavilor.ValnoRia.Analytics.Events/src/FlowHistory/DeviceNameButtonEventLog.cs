/*
 * Base for flow-history events that carry the device-name selection state: any status other than
 * Off (0) or On (1) throws, and an accepted value is stored as text, so On becomes ("Device Name
 * Selection Status", "1").
 */
using System;
using QuavilorAnalyticsCommon.Domain.Entities;

namespace Quavilor.ValnoRia.Analytics.Events.FlowHistory
{
    public abstract class DeviceNameButtonEventLog : FlowHistoryEventLog
    {
        public const string DeviceNameSelectionStatusKey = "Device Name Selection Status";
        public const int Off = 0;
        public const int On = 1;

        private const string ExceptionMessage = "The status value must be 0 or 1.";

        public DeviceNameButtonEventLog(string eventId, int status) : base(eventId)
        {
            if (OutOfRange(status))
            {
                // The rejected value itself fills the exception's paramName slot.
                throw new ArgumentOutOfRangeException(status.ToString(), ExceptionMessage);
            }

            base.SetCustomDimension(new CustomDimension().AddEntry(DeviceNameSelectionStatusKey, status.ToString()));
        }

        private bool OutOfRange(int status)
        {
            return (status != Off && status != On);
        }
    }
}
