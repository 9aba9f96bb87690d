/*
 * Runs as a separate process that writes a Bluetooth address, an authenticated device, a companion
 * device list and a notification port into the shared settings, then exits.
 */
using Quavilor.ValnoRia.Settings;
using Quavilor.ValnoRia.Settings.Authentication;

namespace SettingsProcess
{
    /// <summary>
    /// Writes the settings another process of the package would write, then signals the change.
    /// </summary>
    internal static class Program
    {
        private static void Main()
        {
            ValnoRiaSettings.LocalBluetoothAddress = 0x001A7DDA7113UL;
            AuthenticationLocalSettings.AuthenticatedDevice = new AuthenticatedDeviceInfo(
                "3FA2001B", "127.0.0.1", "127.0.0.1", new byte[] { 1, 2, 3, 250 }, DeviceKind.Phone);
            AuthenticationLocalSettings.AppCompanionDevices = new System.Collections.Generic.List<CompanionDeviceInfo>
            {
                new CompanionDeviceInfo("3FA2001B", "Phone", new ConfigData(new byte[] { 9 }, new byte[] { 8, 7 }, QuavilorPassType.Confirm, DeviceKind.Phone, 0x001A7DDA7113UL, 13), "usb-1"),
            };
            // The port is written last, and SettingsTests waits for this key's change signal.
            ValnoRiaSettings.NotificationPortNumber = 50022;
        }
    }
}
