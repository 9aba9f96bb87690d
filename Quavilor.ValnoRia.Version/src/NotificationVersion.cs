/*
 * Supplies the notification protocol's numbers to FlowVersion: the PC is at 14, a device needs at
 * least 9, and the device version starts at 9. The public constants are version levels that
 * callers can pass to IsTargetDeviceVersionEqualOrHigherThanThisVersion; a device at 12, for
 * example, passes the check against 10 and 12 but not against 13 or 14.
 */
using System;
using Quavilor.Foundation.Diagnostics;
using Quavilor.ValnoRia.Version;

namespace Quavilor.ValnoRia.Version
{
    public sealed class NotificationVersion : FlowVersion
    {
        public const double Notification2019AugVersion_TextURLShareAck = 10d;

        public const double Notification2021JulVersion_NotificationAlarm = 12d;

        public const double Notification2024AprVersion_MultiFileTransfer = 13d;

        public const double Notification2024OctVersion_CtrDynamicIv = 14d;

        private double targetDeviceVersion = 9;

        private const double MinimumTargetDeviceNotificationProtocolVersion = 9d;

        public static NotificationVersion Create() => new NotificationVersion();

        protected override double PCVersion => Notification2024OctVersion_CtrDynamicIv;

        protected override double TargetDeviceVersion
        {
            get => targetDeviceVersion;

            set => targetDeviceVersion = value;
        }

        protected override double MinimumTargetDeviceVersion => MinimumTargetDeviceNotificationProtocolVersion;
    }
}
