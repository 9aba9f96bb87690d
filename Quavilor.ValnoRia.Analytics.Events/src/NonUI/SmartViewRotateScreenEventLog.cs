/*
 * Non-UI event 7113 that records the screen orientation: only Portrait (0) and Landscape (1) are
 * accepted, any other value throws before anything is stored, and the accepted code goes in as
 * text under "Rotation Status", so Landscape yields ("Rotation Status", "1").
 */
using System;
using QuavilorAnalyticsCommon.Domain.Entities;

namespace Quavilor.ValnoRia.Analytics.Events.NonUI
{
    public class SmartViewRotateScreenEventLog : NonUIEventLog
    {
        public const string RotationStatusKey = "Rotation Status";
        public const int Portrait = 0;
        public const int Landscape = 1;

        private const string SmartViewRotateScreenEventId = "7113";
        private const string ExceptionMessage = "The status value must be 0 or 1.";

        public SmartViewRotateScreenEventLog(int status) : base(SmartViewRotateScreenEventId)
        {
            if (RotationOutOfRange(status))
            {
                throw new ArgumentOutOfRangeException(status.ToString(), ExceptionMessage);
            }

            base.SetCustomDimension(new CustomDimension().AddEntry(RotationStatusKey, status.ToString()));
        }

        private bool RotationOutOfRange(int status)
        {
            return (status != Portrait && status != Landscape);
        }
    }
}
