/*
 * Fixes the One UI PC version at 7.0 with a device minimum of 0, but any read or write of the
 * device version throws DesktopAppAccessNotSupportException. Inherited calls that read it, such as
 * IsAvailableVersion or GetTargetDeviceVersion, throw too.
 */
using Quavilor.ValnoRia.Exceptions;
using System.Threading.Tasks;

namespace Quavilor.ValnoRia.Version
{
    public class OneUIVersion : FlowVersion
    {
        public const double OneUI2023JanVersion_5_0 = 5.0;

        public const double OneUI2023JanVersion_6_0 = 6.0;

        public const double OneUI2023JanVersion_6_1 = 6.1;

        public const double OneUI2023JanVersion_7_0 = 7.0;

        private const double MinimumTargetDeviceOneUIVersion = 0;

        private double targetDeviceVersion;

        protected override double PCVersion => OneUI2023JanVersion_7_0;

        public static OneUIVersion Create()
        {
            return new OneUIVersion();
        }

        protected override double TargetDeviceVersion
        {
            get => throw new DesktopAppAccessNotSupportException();
            set => throw new DesktopAppAccessNotSupportException();
        }

        protected override double MinimumTargetDeviceVersion => MinimumTargetDeviceOneUIVersion;

        /// <summary>
        /// This hides the base method rather than overriding it, so a call through a FlowVersion
        /// reference runs the base version, which throws once it reads the device version.
        /// </summary>
        public async Task<bool> TriggerUpdateEvent()
        {
            throw new DesktopAppAccessNotSupportException();
        }

        internal double GetMinimumTargetDeviceVersion() => MinimumTargetDeviceVersion;
    }
}
