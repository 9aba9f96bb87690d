/*
 * Drives the companion device service singleton through its app-service channel and through direct
 * calls to its handlers. The areas covered are firewall lookups from a rules file, clearing the
 * authenticated device on session lock, passing port changes to the USB stack only while the
 * service runs in USB mode, Bluetooth unpairing, and installing the USB driver helper from a
 * package folder. AppSide provides the connection and the collected callbacks seen from the app.
 * Because most effects happen inside the service, several tests read the service's log files.
 * Shared settings such as the connection type are restored after the calls that need them.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Win32;
using Quavilor.ApplicationModel.AppService;
using Quavilor.ValnoRia.Settings;
using Quavilor.ValnoRia.Settings.Authentication;
using Xunit;
using Service = CompanionDeviceService.CompanionDeviceService;

namespace Tests
{
    public class CompanionDeviceServiceTests
    {
        [Fact]
        public async Task SessionLockClearsTheAuthenticatedDeviceAndTellsTheApp()
        {
            // The assertions below expect the package named by this rule line to be allowed, and a
            // name without a line, such as Other, not to be allowed.
            File.WriteAllText(Path.Combine(TestData.Folder, "FirewallRules.txt"),
                "Package?ms-resource://QUAVILORELECTRONICSCoLtd.QuavilorFlux/Resources/DisplayName|true|7|1\n");
            using (var app = new AppSide())
            {
                var channel = AppCommunication.CreateChannel("CompanionDeviceService", "Program");
                // With the service registered as the callback instance, a message sent from the
                // app is dispatched to the service method it names, with its argument.
                channel.AddCallbackInstance(Service.Instance);
                await channel.ConnectAppServiceAsync();
                Assert.True(app.WaitConnected());

                var reply = await app.Connection.SendMessageAsync(new MessageContainer("IsFirewallAllowed", "Package").ToValueSet());
                // The method's boolean result comes back under the reply's "return" key.
                Assert.Equal(true, reply.Message["return"]);
                Assert.False(Service.Instance.IsFirewallAllowed("Other"));

                // A device is stored first so the test can see that the lock handler clears it.
                AuthenticationLocalSettings.AuthenticatedDevice = new AuthenticatedDeviceInfo("A1", "127.0.0.1", "127.0.0.1", new byte[32], DeviceKind.Phone);
                Service.Instance.StartService();
                // The session-switch handler is called directly, between start and stop, with a
                // SessionLock reason.
                Service.Instance.SystemEvents_SessionSwitch(null, new SessionSwitchEventArgs(SessionSwitchReason.SessionLock));
                Service.Instance.StopService();

                Assert.Null(AuthenticationLocalSettings.AuthenticatedDevice);
                string callback;
                // The callback can arrive on another thread, so the test waits up to 5 seconds for
                // it.
                Assert.True(app.Callbacks.TryTake(out callback, 5000));
                Assert.Equal("OnSessionLocked", callback);
                channel.StopAppService();
            }
        }

        [Fact]
        public void UsbPortChangeReachesTheUsbStackOnlyWhileStarted()
        {
            var logFile = TestData.LogFile;
            var service = Service.Instance;
            // Before the service starts, OpenUsb on handle 0 fails and opening a device records no
            // path.
            Assert.False(service.OpenUsb(0));
            service.OpenUsbDevice(@"USB\VID_04E8&PID_6860\R3CN");
            Assert.Null(service.GetOpenedUsbPath());
            // USB mode makes StartService bring up the USB side, and the finally block restores
            // Bluetooth because these settings are shared with later tests.
            ValnoRiaSettings.ValnoRiaConnectionType = ValnoRiaConnectionType.Usb;
            try
            {
                service.StartService();
                // A port change while started is expected in the log with port 50123, and the
                // change after StopService is expected to leave no log line.
                ValnoRiaSettings.AuthenticationPortNumber = 50123;
                service.StopService();
                ValnoRiaSettings.AuthenticationPortNumber = 50124;
            }
            finally
            {
                ValnoRiaSettings.ValnoRiaConnectionType = ValnoRiaConnectionType.Bluetooth;
            }

            service.CloseUsbConnection(50123);
            service.CloseUsb();
            var log = File.ReadAllText(logFile);
            Assert.Contains("[CompanionDeviceService][OpenUsbConnection](57) port : 50123", log);
            // No USB device answers, so opening the connection is expected to log a failure.
            Assert.Contains("ConnectionOpen Failed : CONN_ERROR_", log);
            Assert.DoesNotContain("port : 50124", log);
        }

        [Fact]
        public async Task UnpairingFindsNoPairedDeviceOnTheStandIn()
        {
            var logFile = TestData.LogFile;
            await Quavilor.ValnoRia.Connection.Bluetooth.BluetoothConnection.UnpairBleDeviceAsync(
                "Bluetooth#Bluetooth00:11:22:33:44:55-66:77:88:99:aa:bb");

            var log = File.ReadAllText(logFile);
            // The logged address is the part of the id after the dash, with the second hex digit
            // of each byte masked.
            Assert.Contains("Bluetooth Address : 6*:7*:8*:9*:a*:b*", log);
            // No status line means no unpair result was logged.
            Assert.DoesNotContain("status = ", log);
        }

        [Fact]
        public void UsbDriverHelperIsCopiedAndExtractedButNotStartedWithoutItsSignature()
        {
            var program = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CompanionDeviceService.exe");
            var package = Path.Combine(TestData.Folder, "Package");
            Directory.CreateDirectory(Path.Combine(package, "DesktopApp"));
            // The whole build output is copied so the launched program runs from the package
            // folder together with its dependencies.
            foreach (var file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory))
            {
                File.Copy(file, Path.Combine(package, Path.GetFileName(file)));
            }

            // The archive holds a shell script under the helper's name, and the script would
            // create a file named started if it ran.
            using (var archive = ZipFile.Open(Path.Combine(package, "DesktopApp", "TorvaDor.zip"), ZipArchiveMode.Create))
            using (var writer = new StreamWriter(archive.CreateEntry("TorvaDor.exe").Open()))
            {
                writer.Write("#!/bin/sh\ntouch started\n");
            }

            using (var app = new AppSide())
            {
                // The copy runs under mono as a separate process and connects to AppSide.
                var process = Process.Start(new ProcessStartInfo("mono", Path.Combine(package, Path.GetFileName(program)))
                {
                    UseShellExecute = false,
                    RedirectStandardError = true,
                });
                Assert.True(app.WaitConnected());
                // Not awaited, because progress is read from the channel log rather than from the
                // reply.
                app.Connection.SendMessageAsync(new MessageContainer("InstallUsbDriver", null).ToValueSet());

                var log = Path.Combine(TestData.Folder, "CompanionDeviceService_Channel.log");
                // Waits up to 20 seconds for an exception to be logged, and the process still
                // running afterwards shows that the exception did not end the service.
                Assert.True(SpinWait.SpinUntil(() => File.Exists(log) && File.ReadAllText(log).Contains("Exception : "), 20000));
                Assert.False(process.HasExited);
                process.Kill();
            }

            // The archive and the extracted helper are expected in the data folder, and the
            // missing started file shows the script was never run.
            Assert.True(File.Exists(Path.Combine(TestData.Folder, "TorvaDor.zip")));
            Assert.True(File.Exists(Path.Combine(TestData.Folder, "TorvaDor.exe")));
            Assert.False(File.Exists(Path.Combine(TestData.Folder, "started")));
        }
    }
}
