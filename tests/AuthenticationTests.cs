/*
 * Drives pairing and authentication between the PC side and a PhoneDevice run in the same process.
 * StartPhone starts a phone and points the static ValnoRiaSettings at its authentication port over
 * Wi-Fi. PairAsync then runs the registration steps in the order the app uses them, and
 * AuthenticateAsync starts an AuthenticationManager and waits for its completion. Outcomes arrive
 * as events, so each helper turns one into a task and bounds it with Within. Because the settings
 * are shared between tests, some tests clear the stored values they assert on first.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading.Tasks;
using Phone;
using Quavilor.Devices.Bluetooth;
using Quavilor.Security.ExchangeActiveSyncProvisioning;
using Quavilor.ValnoRia.Authentication.Identity;
using Quavilor.ValnoRia.Settings;
using Quavilor.ValnoRia.Settings.Authentication;
using Windows.Foundation;
using Windows.Security.Cryptography.DataProtection;
using AuthenticationManager = Quavilor.ValnoRia.Authentication.Identity.AuthenticationManager;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Pairing and authentication of the phone stand-in through Quavilor.ValnoRia.Authentication over Wi-Fi on 127.0.0.1, and the
    /// Bluetooth and USB transports, which end where a device would be needed.
    /// </summary>
    public class AuthenticationTests
    {
        /// <summary>
        /// Read as one 48-bit number, 02:00:00:00:00:01 is 0x020000000001, the Bluetooth address
        /// the pairing test expects the PC to store.
        /// </summary>
        private const string PhoneMac = "02:00:00:00:00:01";
        /// <summary>
        /// Handed to the phone; the authentication test checks that the PC copies it into
        /// ValnoRiaSettings.NotificationPortNumber.
        /// </summary>
        private const int PhoneNotificationPort = 45932;

        private static readonly string Folder = TestData.Folder;

        /// <summary>
        /// Computed once from PhoneMac; tests look devices up by this id in the PC's settings.
        /// </summary>
        private static readonly string PhoneId = BluetoothInformation.GetDeviceIdFromMac(PhoneMac);

        /// <summary>
        /// WhenAny returns whichever task finishes first, and only the task itself passes
        /// Assert.Same, so the test fails if it hasn't finished within the given seconds. The
        /// second await then yields the task's result or rethrows its exception.
        /// </summary>
        private static async Task<T> Within<T>(Task<T> task, int seconds)
        {
            Assert.Same(task, await Task.WhenAny(task, Task.Delay(TimeSpan.FromSeconds(seconds))));
            return await task;
        }

        /// <summary>
        /// A phone with a file of its own, listening on a free port that the PC's settings name.
        /// </summary>
        private static PhoneDevice StartPhone(int maxPcs = 2, bool wrongSkHmac = false)
        {
            // Each phone gets its own file name from a new GUID, so each test starts with an empty
            // paired-PC list. AuthenticationPort is read after Start, so the settings name the
            // port the phone actually listens on.
            var phone = new PhoneDevice(PhoneMac, "Phone", 0, PhoneNotificationPort, Path.Combine(Folder, "Phone-" + Guid.NewGuid().ToString("N") + ".json"), maxPcs, wrongSkHmac);
            phone.Start();
            ValnoRiaSettings.ValnoRiaConnectionType = ValnoRiaConnectionType.WiFi;
            ValnoRiaSettings.AuthenticationPortNumber = phone.AuthenticationPort;
            return phone;
        }

        private static async Task<PasskeyReceivedEventArgs> StartPairingAsync(string address, ValnoRiaConnectionType connectionType)
        {
            // RunContinuationsAsynchronously keeps the awaiting test code from running inline
            // inside the manager's event handler. TrySetResult ignores any event raised after the
            // first.
            var received = new TaskCompletionSource<PasskeyReceivedEventArgs>(TaskCreationOptions.RunContinuationsAsynchronously);
            TypedEventHandler<RegistrationManager, PasskeyReceivedEventArgs> onReceived = (sender, e) => received.TrySetResult(e);
            // The handler is subscribed before StartRegistration so that an early PIN isn't
            // missed. It is removed in finally because RegistrationManager.Instance is shared by
            // all tests.
            RegistrationManager.Instance.PasskeyReceived += onReceived;
            try
            {
                RegistrationManager.Instance.StartRegistration(string.Empty, address, connectionType);
                return await Within(received.Task, 10);
            }
            finally
            {
                RegistrationManager.Instance.PasskeyReceived -= onReceived;
            }
        }

        private static async Task<CompanionDeviceErrorCode> ConfirmPinAsync(bool isPinConfirmOk)
        {
            // As with the PIN, the handler is hooked before SendPasskeyConfirm, so an answer
            // raised during the await is still caught.
            var confirmed = new TaskCompletionSource<CompanionDeviceErrorCode>(TaskCreationOptions.RunContinuationsAsynchronously);
            TypedEventHandler<RegistrationManager, PasskeyConfirmedEventArgs> onConfirmed = (sender, e) => confirmed.TrySetResult(e.ErrorCode);
            RegistrationManager.Instance.PasskeyConfirmed += onConfirmed;
            try
            {
                await RegistrationManager.Instance.SendPasskeyConfirm(isPinConfirmOk);
                return await Within(confirmed.Task, 10);
            }
            finally
            {
                RegistrationManager.Instance.PasskeyConfirmed -= onConfirmed;
            }
        }

        /// <summary>
        /// What the app does: start, compare the PIN, confirm, register the device.
        /// </summary>
        private static async Task PairAsync(PhoneDevice phone)
        {
            // The PIN reported to the PC must equal the one the phone generated, as the user would
            // compare them on both screens.
            var passkey = await StartPairingAsync("127.0.0.1", ValnoRiaConnectionType.WiFi);
            Assert.Equal(CompanionDeviceErrorCode.Success, passkey.ErrorCode);
            Assert.Equal(phone.Pin, passkey.Passkey);
            Assert.Equal(CompanionDeviceErrorCode.Success, await ConfirmPinAsync(true));
            // Registering is a start and finish pair after the PIN is confirmed; StopRegistration
            // closes the registration once the device is kept.
            Assert.Equal(CompanionDeviceErrorCode.Success, await RegistrationManager.Instance.StartRegisteringInAppDevice());
            Assert.Equal(CompanionDeviceErrorCode.Success, RegistrationManager.Instance.FinishRegisteringInAppDevice(string.Empty));
            RegistrationManager.Instance.StopRegistration();
        }

        private static async Task<CompanionDeviceErrorCode> AuthenticateAsync(AuthenticationManager manager)
        {
            var completed = new TaskCompletionSource<CompanionDeviceErrorCode>(TaskCreationOptions.RunContinuationsAsynchronously);
            // The handler is never removed, which holds because every caller passes a newly
            // created manager.
            manager.AuthenticationCompleted += (sender, e) => completed.TrySetResult(e.ErrorCode);
            manager.StartAuthentication();
            return await Within(completed.Task, 10);
        }

        [Fact]
        public async Task PairingShowsOnePinOnBothSidesAndKeepsTheDeviceWithItsAuthKeyProtected()
        {
            using (var phone = StartPhone())
            {
                await PairAsync(phone);

                // Single fails if the phone was stored twice or not at all.
                var device = AuthenticationLocalSettings.AppCompanionDevices.Single(x => x.DeviceId == PhoneId);
                Assert.Equal("Phone", device.DeviceFriendlyName);
                Assert.Equal(DeviceKind.Phone, device.Configuration.DeviceTypeV2);
                Assert.Equal(0x020000000001UL, device.Configuration.BluetoothAddress);

                // The phone keeps the same AuthKey; the PC keeps it only protected.
                var authKey = phone.PairedPcs.Find(LocalDeviceInformation.GetLocalSystemId()).AuthKey;
                // The phone's AuthKey must be 32 bytes, differ from the stored bytes, and equal
                // them once unprotected with "LOCAL=user". This shows the PC stores only the
                // DataProtectionProvider output.
                Assert.Equal(32, authKey.Length);
                Assert.NotEqual(authKey, device.Configuration.AuthKey);
                Assert.Equal(authKey, (await new DataProtectionProvider("LOCAL=user").UnprotectAsync(device.Configuration.AuthKey.AsBuffer())).ToArray());
            }
        }

        [Fact]
        public async Task CancellingThePinStopsTheRegistration()
        {
            // Cleared first so that Assert.Empty below can't see devices stored by another test.
            AuthenticationLocalSettings.AppCompanionDevices = null;
            using (var phone = StartPhone())
            {
                var passkey = await StartPairingAsync("127.0.0.1", ValnoRiaConnectionType.WiFi);
                Assert.Equal(phone.Pin, passkey.Passkey);

                Assert.Equal(CompanionDeviceErrorCode.PinConfirmationCanceled, await ConfirmPinAsync(false));

                // The connection is gone once the cancel is handled: a later confirmation no longer
                // reaches the phone.
                await Task.Delay(200);
                // After the 200 ms pause the confirmation is sent anyway, and the 500 ms pause
                // leaves time for a pairing to be recorded before checking that none was.
                await RegistrationManager.Instance.SendPasskeyConfirm(true);
                await Task.Delay(500);
                Assert.Null(phone.PairedPcs.Find(LocalDeviceInformation.GetLocalSystemId()));
                Assert.Empty(AuthenticationLocalSettings.AppCompanionDevices);
            }
        }

        [Fact]
        public async Task APhonePairedWithItsMaximumOfPcsRefusesAnotherOne()
        {
            using (var phone = StartPhone(maxPcs: 1))
            {
                // Filling the phone's single slot with another PC makes it refuse this pairing
                // before a PIN exists, so Pin stays null and the passkey is empty.
                phone.PairedPcs.Add(new PairedPc { PcId = "ANOTHER-PC", PcName = "Another PC", AuthKey = new byte[32], DeviceKey = new byte[32] });

                var passkey = await StartPairingAsync("127.0.0.1", ValnoRiaConnectionType.WiFi);

                Assert.Equal(CompanionDeviceErrorCode.MaximumDeviceRegistered, passkey.ErrorCode);
                Assert.Equal(string.Empty, passkey.Passkey);
                // The PC learns the phone's limit, 1 here, from the refusal.
                Assert.Equal(1, RegistrationManager.Instance.MaxRegistrationAvailableDevice);
                Assert.Null(phone.Pin);
            }
        }

        [Fact]
        public async Task AuthenticatingThePairedPhoneStoresTheSessionKeyBothSidesDerived()
        {
            using (var phone = StartPhone())
            {
                await PairAsync(phone);
                // Both values are cleared so the device and the protocol version checked below can
                // only come from this authentication.
                AuthenticationLocalSettings.AuthenticatedDevice = null;
                AuthenticationLocalSettings.TargetAuthenticationProtocolVersion = 0;

                // Found by UDP discovery, then reached at the port the phone answered with.
                Assert.Equal(CompanionDeviceErrorCode.Success, await AuthenticateAsync(AuthenticationManager.Create(PhoneId, AuthenticationKind.InApp)));

                var authenticated = AuthenticationLocalSettings.AuthenticatedDevice;
                Assert.Equal(PhoneId, authenticated.DeviceId);
                Assert.Equal("127.0.0.1", authenticated.RemoteAddress);
                Assert.Equal(DeviceKind.Phone, authenticated.DeviceType);
                Assert.Equal(32, authenticated.SessionKey.Length);
                // Each side derives the session key on its own; equality shows the two derivations
                // agree.
                Assert.Equal(phone.SessionKey, authenticated.SessionKey);
                Assert.Equal(13, AuthenticationLocalSettings.TargetAuthenticationProtocolVersion);
                Assert.Equal(PhoneId, AuthenticationLocalSettings.LastConnectedDeviceId);
                Assert.Equal(PhoneNotificationPort, ValnoRiaSettings.NotificationPortNumber);
            }
        }

        [Fact]
        public async Task AWrongSkHmacFailsTheAuthentication()
        {
            // With wrongSkHmac set on the phone, the PC must report AuthenticationFailed and leave
            // no authenticated device stored.
            using (var phone = StartPhone(wrongSkHmac: true))
            {
                await PairAsync(phone);
                AuthenticationLocalSettings.AuthenticatedDevice = null;

                Assert.Equal(CompanionDeviceErrorCode.AuthenticationFailed, await AuthenticateAsync(AuthenticationManager.Create(PhoneId, AuthenticationKind.InApp)));
                Assert.Null(AuthenticationLocalSettings.AuthenticatedDevice);
            }
        }

        [Fact]
        public async Task APhoneThatNoLongerKnowsThePcAnswersThatItWasRemoved()
        {
            using (var phone = StartPhone())
            {
                await PairAsync(phone);
            }

            // The new phone has a new file and so no record of this PC, while the PC still holds
            // the device from the first pairing.
            using (StartPhone())
            {
                Assert.Equal(CompanionDeviceErrorCode.RemovedOnPeer, await AuthenticateAsync(AuthenticationManager.Create(PhoneId, AuthenticationKind.InApp)));
            }
        }

        [Fact]
        public async Task OverBluetoothPairingAndAuthenticationEndWithoutAPairedDevice()
        {
            var pairing = new TaskCompletionSource<CompanionDeviceErrorCode>(TaskCreationOptions.RunContinuationsAsynchronously);
            TypedEventHandler<AuthenticationManager, AuthenticationCompletedEventArgs> onCompleted = (sender, e) => pairing.TrySetResult(e.ErrorCode);
            RegistrationManager.Instance.AuthenticationCompleted += onCompleted;
            try
            {
                // Over Bluetooth, pairing ends with BluetoothNotPaired, reported through
                // RegistrationManager's AuthenticationCompleted event instead of a PIN;
                // StopRegistration runs in finally whatever the outcome.
                RegistrationManager.Instance.StartRegistration(string.Empty, "1A2B3C4D5E6F", ValnoRiaConnectionType.Bluetooth);
                Assert.Equal(CompanionDeviceErrorCode.BluetoothNotPaired, await Within(pairing.Task, 10));
            }
            finally
            {
                RegistrationManager.Instance.AuthenticationCompleted -= onCompleted;
                RegistrationManager.Instance.StopRegistration();
            }

            ValnoRiaSettings.ValnoRiaConnectionType = ValnoRiaConnectionType.Bluetooth;
            // The device is built by hand with the phone's id, address and version 13, so
            // authentication can start without pairing first.
            var device = new CompanionDeviceInfo(PhoneId, "Phone", new ConfigData(null, new byte[0], QuavilorPassType.Unknown, DeviceKind.Phone, 0x020000000001UL, 13), string.Empty);
            Assert.Equal(CompanionDeviceErrorCode.BluetoothNotPaired, await AuthenticateAsync(AuthenticationManager.Create(device, AuthenticationKind.InApp)));
        }

        [Fact]
        public async Task OverUsbWithoutAPhoneAuthenticationEndsDisconnected()
        {
            // No answer to the discovery on 127.0.0.1, then nobody at the default port after 2.5 s.
            ValnoRiaSettings.ValnoRiaConnectionType = ValnoRiaConnectionType.Usb;
            var device = new CompanionDeviceInfo(PhoneId, "Phone", new ConfigData(null, new byte[0], QuavilorPassType.Unknown, DeviceKind.Phone, 0x020000000001UL, 13), string.Empty);

            Assert.Equal(CompanionDeviceErrorCode.Disconnected, await AuthenticateAsync(AuthenticationManager.Create(device, AuthenticationKind.InApp)));
            // Checks that the USB attempt ends with the default authentication port in the
            // setting, not a port stored by an earlier Wi-Fi test.
            Assert.Equal(ValnoRiaSettings.DefaultAuthenticationPortNumber, ValnoRiaSettings.AuthenticationPortNumber);
        }
    }
}
