/*
 * Fixes the Smart View PC version at 5 with a device minimum of 0, while any read or write of the
 * device version throws DesktopAppAccessNotSupportException. Inherited checks that read the device
 * version therefore throw, and only GetPCVersion, GetRealPCVersion and
 * GetMinimumTargetDeviceVersion return values. The public constants list version levels from 1 to
 * 5.
 */
using Quavilor.ValnoRia.Exceptions;
using System.Threading.Tasks;

namespace Quavilor.ValnoRia.Version
{
    public sealed class SmartViewVersion : FlowVersion
    {
        public const double SmartView2019DecVersion_DynamicPort = 1d;

        public const double SmartView2021JanVersion_MouseRightButton = 2d;

        public const double SmartView2023JanVersion_SecureLockScreen = 3d;

        public const double SmartView2023AugVersion_NativeMirroring = 4d;

        public const double SmartView2024OctVersion_AdaptiveBitrate = 5d;

        private double targetDeviceVersion;

        private const double MinimumTargetDeviceSmartViewProtocolVersion = 0d;

        public static SmartViewVersion Create()
        {
            return new SmartViewVersion();
        }

        protected override double PCVersion => SmartView2024OctVersion_AdaptiveBitrate;

        protected override double TargetDeviceVersion
        {
            get => throw new DesktopAppAccessNotSupportException();
            set => throw new DesktopAppAccessNotSupportException();
        }

        protected override double MinimumTargetDeviceVersion => MinimumTargetDeviceSmartViewProtocolVersion;

        /// <summary>
        /// Declared without override, so this hides the base TriggerUpdateEvent; a call through a
        /// FlowVersion reference runs the base method instead, which also throws on reading the
        /// device version.
        /// </summary>
        public async Task<bool> TriggerUpdateEvent()
        {
            throw new DesktopAppAccessNotSupportException();
        }

        internal double GetMinimumTargetDeviceVersion() => MinimumTargetDeviceVersion;
    }
}
