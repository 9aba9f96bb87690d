/*
 * Checks how the settings classes store and read values. It covers values written by another
 * process, with their types and change signal, and fallbacks to defaults for removed or zero
 * settings. It also covers unreadable device JSON, and a companion list stored as JSON that is
 * rewritten in composite form on read and emptied by deregistering.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Quavilor.Data.Json;
using Quavilor.Storage;
using Quavilor.ValnoRia.Settings;
using Quavilor.ValnoRia.Settings.Authentication;
using Windows.Foundation;
using Windows.Storage;
using Xunit;

namespace Tests
{
    public class SettingsTests
    {
        [Fact]
        public void SettingsWrittenByAnotherProcessKeepTheirTypesAndRaiseDataChanged()
        {
            Assert.True(Directory.Exists(TestData.Folder));
            var changed = new ManualResetEventSlim();
            TypedEventHandler<ApplicationData, object> handler = (sender, args) =>
            {
                // DataChanged carries no key, so the handler reads the changed key from the
                // settings class and ignores changes to other keys.
                if (ValnoRiaSettings.DataChangedKey == "NotificationPortNumber")
                {
                    changed.Set();
                }
            };
            ApplicationData.Current.DataChanged += handler;
            try
            {
                var program = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SettingsProcess.exe");
                // The helper is started through mono from the test's own output folder. It must
                // exit with 0 within 60 seconds.
                var process = Process.Start(new ProcessStartInfo("mono", program) { UseShellExecute = false });
                Assert.True(process.WaitForExit(60000));
                Assert.Equal(0, process.ExitCode);
                // The change signal may arrive after the exit, so it gets up to five more seconds.
                Assert.True(changed.Wait(5000));
            }
            finally
            {
                // The handler is removed in finally, so a failed run doesn't leave it attached to
                // the shared ApplicationData.
                ApplicationData.Current.DataChanged -= handler;
            }

            Assert.Equal(50022, ValnoRiaSettings.NotificationPortNumber);
            // The values read back keep their types: the address as ulong, the key as bytes with
            // 250 included, and the device kind as the enum.
            Assert.Equal(0x001A7DDA7113UL, ValnoRiaSettings.LocalBluetoothAddress);
            var device = AuthenticationLocalSettings.AuthenticatedDevice;
            Assert.Equal(new byte[] { 1, 2, 3, 250 }, device.SessionKey);
            Assert.Equal(DeviceKind.Phone, device.DeviceType);
            var companion = Assert.Single(AuthenticationLocalSettings.AppCompanionDevices);
            Assert.Equal(new byte[] { 8, 7 }, companion.Configuration.AuthKey);
            Assert.Equal("Phone", AuthenticationLocalSettings.GetAuthenticatedCompanionDeviceName());
        }

        [Fact]
        public void PortsFallBackToTheirDefaultsAndSignalTheirKey()
        {
            LocalSettings.RemoveLocalSettings("AuthenticationPortNumber");
            Assert.Equal(ValnoRiaSettings.DefaultAuthenticationPortNumber, ValnoRiaSettings.AuthenticationPortNumber);

            // Zero isn't kept as a port: it reads back as the default, and the write still records
            // this key as the last one changed.
            ValnoRiaSettings.AuthenticationPortNumber = 0;
            Assert.Equal(ValnoRiaSettings.DefaultAuthenticationPortNumber, ValnoRiaSettings.AuthenticationPortNumber);
            Assert.Equal("AuthenticationPortNumber", ValnoRiaSettings.DataChangedKey);
            LocalSettings.RemoveLocalSettings("ValnoRiaConnectionType");
            Assert.Equal(ValnoRiaConnectionType.Bluetooth, ValnoRiaSettings.ValnoRiaConnectionType);
        }

        [Fact]
        public void UnreadableDeviceJsonReadsAsNoDevice()
        {
            LocalSettings.SetLocalSettings("AuthenticatedDevice", "{\"DeviceId\":");

            // The getter yields null for this truncated JSON even though the serializer throws on
            // it, so reading the setting absorbs the failure.
            Assert.Null(AuthenticationLocalSettings.AuthenticatedDevice);
            Assert.ThrowsAny<Exception>(() => JsonDataSerializer.Deserialize<AuthenticatedDeviceInfo>("{\"DeviceId\":"));
        }

        [Fact]
        public void DeviceListStoredAsJsonIsRewrittenAsCompositeAndDeregistered()
        {
            var info = new AuthenticatedDeviceInfo("A1", "127.0.0.1", "127.0.0.1", new byte[] { 1, 255 }, DeviceKind.Tablet);
            var json = JsonDataSerializer.Serialize(info);
            // The serializer writes byte arrays as lists of numbers and the enum as its number, so
            // Tablet gives 2.
            Assert.Contains("\"SessionKey\":[1,255]", json);
            Assert.Contains("\"DeviceType\":2", json);

            var config = new ConfigData(null, new byte[] { 5 }, QuavilorPassType.Confirm, DeviceKind.Tablet, 1, 9);
            LocalSettings.SetLocalSettings("AppCompanionDevices",
                JsonDataSerializer.Serialize(new List<CompanionDeviceInfo> { new CompanionDeviceInfo("A1", "Tab", config, null) }));

            var device = Assert.Single(AuthenticationLocalSettings.AppCompanionDevices);
            Assert.Equal("Tab", device.DeviceFriendlyName);
            // Version 9 was stored, yet 13 is read back.
            Assert.Equal(13, device.Configuration.Version);
            // Reading the list has replaced the stored JSON string with a composite value.
            Assert.IsType<ApplicationDataCompositeValue>(LocalSettings.GetLocalSettings("AppCompanionDevices"));

            AuthenticationLocalSettings.DeregisterDevice(device);
            Assert.Empty(AuthenticationLocalSettings.AppCompanionDevices);
        }
    }
}
