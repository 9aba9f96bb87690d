/*
 * Non-UI event 7111 that records a resolution code as text under "Resolution Type"; codes outside
 * Low (0) to Auto (3) throw ArgumentOutOfRangeException.
 */
using System;
using QuavilorAnalyticsCommon.Domain.Entities;

namespace Quavilor.ValnoRia.Analytics.Events.NonUI
{
    public class SmartViewResolutionEventLog : NonUIEventLog
    {
        public const string ResolutionTypeKey = "Resolution Type";
        public const int Low = 0;
        public const int Medium = 1;
        public const int High = 2;
        public const int Auto = 3;

        private const string SmartViewResolutionEventId = "7111";
        private const string ExceptionMessage = "The type value must be 0, 1, 2, or 3.";

        public SmartViewResolutionEventLog(int resolutionType) : base(SmartViewResolutionEventId)
        {
            if (ResolutionOutOfRange(resolutionType))
            {
                throw new ArgumentOutOfRangeException(resolutionType.ToString(), ExceptionMessage);
            }

            base.SetCustomDimension(new CustomDimension().AddEntry(ResolutionTypeKey, resolutionType.ToString()));
        }

        private bool ResolutionOutOfRange(int type)
        {
            // An inclusive range test that relies on the four constants being consecutive, so a
            // new code outside 0..3 needs this check widened; for example 3 passes, while 4 and -1
            // throw.
            return (type < Low || type > Auto);
        }
    }
}
