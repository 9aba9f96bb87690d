/*
 * Decides whether the PC and a connected device can use one protocol, with each subclass supplying
 * the PC version, the device version and the device minimum. A pair is usable when the device is
 * at or above the minimum and the PC is at or above the device. When it is not, TriggerUpdateEvent
 * logs the reason and launches a NeedToUpdate request naming the side that is behind. The device
 * version should be set before any check, or the subclass default is compared.
 */
using System;
using Quavilor.Foundation.Diagnostics;
using System.Threading.Tasks;

namespace Quavilor.ValnoRia.Version
{
    public abstract class FlowVersion
    {
        private const string TargetValnoRiaName = "PhoneValnoRia";
        private const string PCValnoRiaName = "PCValnoRia";

        protected abstract double PCVersion { get; }

        protected abstract double TargetDeviceVersion { get; set; }

        protected abstract double MinimumTargetDeviceVersion { get; }

        /// <summary>
        /// The cast truncates, so a PC version of 6.1 reads as 6; GetRealPCVersion keeps the
        /// fraction.
        /// </summary>
        public int GetPCVersion() => (int) PCVersion;

        public double GetRealPCVersion() => PCVersion;

        public int GetTargetDeviceVersion() => (int) TargetDeviceVersion;

        public void SetTargetDeviceVersion(double version) => TargetDeviceVersion = version;

        public bool IsAvailableVersion()
        {
            WriteVersionLogIfDifferentVersion();

            // Example with PC 14 and minimum 9: device 12 passes, device 8 fails the minimum, and
            // device 15 fails because the PC is older.
            return !IsTargetDeviceVersionLowerThanMinVersion() && !IsPCVersionLowerThanTargetVersion();
        }

        private void WriteVersionLogIfDifferentVersion()
        {
            // Only an exact match skips logging, so a compatible pair such as device 12 with PC 14
            // is still logged.
            if (TargetDeviceVersion == PCVersion) return;

            LogManager.Instance.Write($"Protocol version info : connected device({TargetDeviceVersion}), " +
                                      $"PC({PCVersion}), " +
                                      $"minimum connected device({MinimumTargetDeviceVersion})");
        }

        private bool IsTargetDeviceVersionLowerThanMinVersion() => TargetDeviceVersion < MinimumTargetDeviceVersion;

        private bool IsPCVersionLowerThanTargetVersion() => PCVersion < TargetDeviceVersion;

        public async Task<bool> TriggerUpdateEvent()
        {
            // The minimum check comes first and each branch returns, so at most one update request
            // is launched per call.
            if (IsTargetDeviceVersionLowerThanMinVersion())
            {
                await TriggerTargetDeviceUpdateEvent();
                return true;
            }

            if (IsPCVersionLowerThanTargetVersion())
            {
                await TriggerPCUpdateEvent();
                return true;
            }

            return false;
        }

        private async Task TriggerTargetDeviceUpdateEvent()
        {
            LogManager.Instance.Write("Target Device protocol version is lower than PC protocol version");
            await LaunchNeedToUpdateProtocol(TargetValnoRiaName, TargetDeviceVersion);
        }

        private async Task TriggerPCUpdateEvent()
        {
            LogManager.Instance.Write("PC protocol version is lower than Target Device protocol version");
            // Both update paths pass the device's version, not the PC's, as the PhoneVersion value
            // of the URI.
            await LaunchNeedToUpdateProtocol(PCValnoRiaName, TargetDeviceVersion);
        }

        private async Task LaunchNeedToUpdateProtocol(string target, double connectedDeviceVersion)
        {
            await Windows.System.Launcher.LaunchUriAsync(new Uri($"sec-uap-valnoria:NeedToUpdate?Target={target}&PhoneVersion={connectedDeviceVersion}"));
        }

        public bool IsTargetDeviceVersionEqualOrHigherThanThisVersion(double version) => TargetDeviceVersion >= version;
    }
}
