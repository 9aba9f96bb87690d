/*
 * Runs the pairing of a companion phone with this PC through one shared instance built on a base
 * authentication manager. StartRegistration makes a placeholder device record and starts a Wi-Fi,
 * USB, Bluetooth or direct host connection. Once the connection reports Connected, an ECDH
 * registration request goes out with a fresh public key and challenge. The reply fills in the
 * device details, derives the shared secret, checks the challenge and raises PasskeyReceived with
 * a passkey; SendPasskeyConfirm returns the user's decision and the phone's answer raises
 * PasskeyConfirmed. StartRegisteringInAppDevice then derives and protects an auth key, and
 * FinishRegisteringInAppDevice stores the device, while Device and ErrorCode carry state between
 * these steps.
 */
using System;
using Quavilor.Foundation.Diagnostics;
using Quavilor.ValnoRia.Authentication.Connection;
using Quavilor.ValnoRia.Authentication.Protocol;
using Quavilor.ValnoRia.Connection;
using Quavilor.ValnoRia.Settings.Authentication;
using Quavilor.ValnoRia.Version;
using System.Threading.Tasks;
using Quavilor.ValnoRia.Settings;
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;
using Quavilor.Data;
using Quavilor.Security;
using Quavilor.Devices;
using Windows.Networking;
using Windows.Security.ExchangeActiveSyncProvisioning;
using Windows.Storage.Streams;

namespace Quavilor.ValnoRia.Authentication.Identity
{
    public class RegistrationManager : AuthenticationManager
    {
        /// <summary>
        /// Both constants are matched as substrings against the lowercased manufacturer and product
        /// names in GetManufacturerType.
        /// </summary>
        private const string QuavilorElectronics = "quavilor electronics";
        private const string Galaxy = "galaxy";
        /// <summary>
        /// Supplies the PC version that is stamped on every packet and every ConfigData built here.
        /// </summary>
        AuthenticationVersion authenticationVersion;
        /// <summary>
        /// Created on the first read of Instance and reused for every later read.
        /// </summary>
        private static RegistrationManager instance;

        public event Windows.Foundation.TypedEventHandler<RegistrationManager, PasskeyReceivedEventArgs> PasskeyReceived;

        public event Windows.Foundation.TypedEventHandler<RegistrationManager, PasskeyConfirmedEventArgs> PasskeyConfirmed;

        /// <summary>
        /// Set from the sender of each received packet. GetPasskeyFromResponse falls back to it for
        /// the device id and Bluetooth address when the reply leaves them empty.
        /// </summary>
        public HostName RemoteHostName { get; private set; } = null;

        public static RegistrationManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new RegistrationManager();
                }
                return instance;
            }
        }

        /// <summary>
        /// Defaults to 2 and changes only when a MaximumDeviceRegistered reply carries a number in
        /// its Description.
        /// </summary>
        public int MaxRegistrationAvailableDevice { get; private set; } = 2;

        /// <summary>
        /// Written only while replies are handled. OnRegistrationReceived reads it after each
        /// handled CDF reply to decide whether to tear the connection down.
        /// </summary>
        public CompanionDeviceErrorCode ErrorCode { get; private set; } = CompanionDeviceErrorCode.Unknown;

        /// <summary>
        /// The constructor is private, so Instance is the only way to get a manager.
        /// </summary>
        private RegistrationManager()
        {
            authenticationVersion = AuthenticationVersion.Create();
        }

        /// <param name="deviceId"></param>
        /// <param name="remoteAddress"></param>
        /// <param name="connectionType"></param>
        public void StartRegistration(string deviceId, string remoteAddress, ValnoRiaConnectionType connectionType)
        {
            LogManager.Instance.WriteDeviceIdAndRemoteAddressAndConnectionType(deviceId, remoteAddress, connectionType.ToString());

            // Placeholder config with no keys, an unknown pass type, the PC device kind and a
            // Bluetooth address of 0. GetPasskeyFromResponse and the in-app steps fill it in
            // later.
            ConfigData config = new ConfigData(null, null, QuavilorPassType.Unknown, DeviceKind.PC, 0, authenticationVersion.GetPCVersion());
            Device = new CompanionDeviceInfo(deviceId, string.Empty, config, string.Empty);

            AuthenticationKind = AuthenticationKind.Register;

            ValnoRiaConnectionType = connectionType;

            // The connection is created before branching so that every connect path below uses the
            // same object.
            authenticationConnection = this.CreateAuthenticationConnection();

            // With no address, Wi-Fi and USB start from the device id. Any other connection type
            // with an empty address starts nothing here.
            if (string.IsNullOrEmpty(remoteAddress))
            {
                if (ValnoRiaConnectionType == ValnoRiaConnectionType.WiFi)
                {
                    StartConnectWiFi(Device.DeviceId);
                }
                else if (ValnoRiaConnectionType == ValnoRiaConnectionType.Usb)
                {
                    StartConnectUsb(Device.DeviceId);
                }
            }
            else
            {
                if (connectionType == ValnoRiaConnectionType.Bluetooth)
                {
                    // The address must be plain hex digits, for example "0011AABBCCDD".
                    // ulong.Parse with HexNumber throws on separators such as colons, and the
                    // exception reaches the caller.
                    ConnectBluetooth(ulong.Parse(remoteAddress, System.Globalization.NumberStyles.HexNumber));
                }
                else
                {
                    HostName remoteHostName = new HostName(remoteAddress);
                    // Any non-Bluetooth type with an address connects by host name to the
                    // configured authentication port on a plain, unencrypted socket.
                    authenticationConnection.Connect(remoteHostName, ValnoRiaSettings.AuthenticationPortNumber.ToString(), Windows.Networking.Sockets.SocketProtectionLevel.PlainSocket, true);
                }
            }
        }

        /// <summary>
        /// Handlers are detached before Dispose so no late event reaches this manager. The null
        /// check makes repeated calls harmless, and the UDP watcher is stopped either way.
        /// </summary>
        public void StopRegistration()
        {
            if (authenticationConnection != null)
            {
                authenticationConnection.Received -= AuthenticationConnection_Received;
                authenticationConnection.Connected -= AuthenticationConnection_Connected;
                authenticationConnection.Disconnected -= AuthenticationConnection_Disconnected;
                authenticationConnection.Dispose();
                authenticationConnection = null;
            }

            StopUdpWatcher();
        }

        public void SendRegistration()
        {
            LogManager.Instance.Write("(+)");
            try
            {
                RequestPacket packet = null;

                // The key pair and challenge are kept in the EcdhHelper singleton, so
                // GetPasskeyFromResponse can later derive the secret and verify the phone's reply
                // against them.
                EcdhHelper.Instance.CreateEcdhKeyPair("P-256");
                var hostPublicKey = EcdhHelper.Instance.GetPubKey();
                var sendChallengeDataBytes = EcdhHelper.Instance.CreateChallengeData();
                var manufacturerType = GetManufacturerType();

                // The body carries the public key, the challenge, the RFCOMM trigger UUID in
                // hyphenated "D" form and the manufacturer type.
                IRequestBodyPacket body = new CdfRegistrationRequestBody(hostPublicKey, sendChallengeDataBytes, RfcommPhoneTriggerUuid.ToString("D"), manufacturerType, true);

                packet = new RequestPacket(TagType.Cdf, SubTagType.RegistrationRequest, "RegisterCDF", body, LocalDeviceId, ValnoRiaSettings.LocalBluetoothAddress, LocalDeviceName, authenticationVersion.GetPCVersion());

                // Any exception is only logged. The caller gets no failure signal and no
                // PasskeyReceived event is raised from here.
                SendPacket(packet.ToCommandBytes());
            }
            catch (Exception ex)
            {
                LogManager.Instance.Write("Exception : " + ex);
            }
        }

        /// <summary>
        /// True maps to OK with PinConfirmed, and false maps to user-canceled with PinCanceled. A
        /// send failure is logged and swallowed.
        /// </summary>
        public async Task SendPasskeyConfirm(bool isPinConfirmOk)
        {
            try
            {
                ResponsePacket packet = null;
                ConfirmPinResultType confirmPinResult = ConfirmPinResultType.CDF_CONFIRM_PIN_ERRORCODE_UNKNOWN;
                StatusCode statusCode = StatusCode.Unknown;

                if (isPinConfirmOk == true)
                {
                    confirmPinResult = ConfirmPinResultType.OK;
                    statusCode = StatusCode.PinConfirmed;
                }
                else
                {
                    confirmPinResult = ConfirmPinResultType.CDF_CONFIRM_PIN_ERRORCODE_USERCANCELED;
                    statusCode = StatusCode.PinCanceled;
                }

                IRequestBodyPacket body = new CdfPinConfirmRequestBody(confirmPinResult);

                packet = new ResponsePacket(TagType.Cdf, SubTagType.PinConfirmResponse, statusCode, body, LocalDeviceId, ValnoRiaSettings.LocalBluetoothAddress, LocalDeviceName, authenticationVersion.GetPCVersion());

                await SendPacketAsync(packet.ToCommandBytes());
            }
            catch (Exception ex)
            {
                LogManager.Instance.Write("Exception : " + ex);
            }

        }

        /// <returns></returns>
        public async Task<CompanionDeviceErrorCode> StartRegisteringInAppDevice()
        {
            CompanionDeviceErrorCode errorCode = CompanionDeviceErrorCode.StartRegistrationFailed;
            try
            {
                LogManager.Instance.Write("(+)");

                EcdhHelper.Instance.CreateDeviceKeyAndAuthKeyForCDF();

                // The returned device key is discarded; only the auth key is kept on the device
                // configuration.
                EcdhHelper.Instance.GetDeviceKeyForCDF();
                Device.Configuration.AuthKey = EcdhHelper.Instance.GetAuthKeyForCDF();

                errorCode = await ProtectAuthKey();
            }
            catch (Exception ex)
            {
                LogManager.Instance.Write("Exception : " + ex);
            }
            return errorCode;
        }

        /// <returns></returns>
        public CompanionDeviceErrorCode FinishRegisteringInAppDevice(string usbId)
        {
            CompanionDeviceErrorCode errorCode = CompanionDeviceErrorCode.FinishRegistrationFailed;
            try
            {
                AuthenticationLocalSettings.DeregisterDevice(Device);

                // AuthKey here holds the protected bytes when StartRegisteringInAppDevice
                // succeeded. Pass type, device kind and Bluetooth address come from the
                // registration reply.
                ConfigData config = new ConfigData(null, Device.Configuration.AuthKey,
                  Device.Configuration.QuavilorPassType, Device.Configuration.DeviceTypeV2, Device.Configuration.BluetoothAddress,
                  authenticationVersion.GetPCVersion());

                CompanionDeviceInfo deviceInfo = new CompanionDeviceInfo(Device.DeviceId, Device.DeviceFriendlyName, config, usbId);

                Device = deviceInfo;

                // The list is read, extended and assigned back so the setter stores the change.
                var appCompanionDevices = AuthenticationLocalSettings.AppCompanionDevices;
                appCompanionDevices.Add(deviceInfo);
                AuthenticationLocalSettings.AppCompanionDevices = appCompanionDevices;

                errorCode = CompanionDeviceErrorCode.Success;
            }
            catch (Exception ex)
            {
                LogManager.Instance.Write("Exception : " + ex);
            }
            return errorCode;
        }

        /// <summary>
        /// "LOCAL=user" ties the protection to the current user on this machine. The plain key is
        /// replaced only on success; on a null result or an exception AuthKey stays as it was and
        /// the result is EncryptionFailed.
        /// </summary>
        private async Task<CompanionDeviceErrorCode> ProtectAuthKey()
        {
            var errorCode = CompanionDeviceErrorCode.EncryptionFailed;
            try
            {
                var provider = new Windows.Security.Cryptography.DataProtection.DataProtectionProvider("LOCAL=user");
                var encryptedKey = await provider.ProtectAsync(Device.Configuration.AuthKey.AsBuffer());

                if (encryptedKey != null)
                {
                    Device.Configuration.AuthKey = encryptedKey.ToArray();
                    errorCode = CompanionDeviceErrorCode.Success;
                }
                else
                {
                    LogManager.Instance.Write("Encrypted Key is null.");
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.Write("Exception : " + ex);
            }

            return errorCode;
        }

        /// <param name="device"></param>
        public static void UpdateCompanionDeviceName(CompanionDeviceInfo device)
        {
            LogManager.Instance.Write("(+)");

            if (device != null)
            {
                var deviceList = AuthenticationLocalSettings.FindCompanionDevices();
                var deviceFound = deviceList.FirstOrDefault(x => x.DeviceId == device.DeviceId);
                if (deviceFound != null)
                {
                    deviceFound.DeviceFriendlyName = device.DeviceFriendlyName;
                    AuthenticationLocalSettings.AppCompanionDevices = deviceList;
                }
            }
        }

        /// <summary>
        /// Example: manufacturer "Quavilor Electronics Co." with product "Galaxy Book" gives
        /// Galaxy, and the same manufacturer with "Notebook 9" gives Quavilor. A failure while
        /// reading device information is logged and gives Others.
        /// </summary>
        public static ManufacturerType GetManufacturerType()
        {
            var manufacturerType = ManufacturerType.Others;
            try
            {
                var deviceInformation = new EasClientDeviceInformation();
                var manufacturer = deviceInformation.SystemManufacturer;
                var productName = deviceInformation.SystemProductName;

                if (!string.IsNullOrEmpty(manufacturer))
                {
                    manufacturer = manufacturer.ToLowerInvariant();
                    // The Galaxy check is only made for Quavilor machines. A Galaxy product name
                    // from another manufacturer still gives Others.
                    if (manufacturer.Contains(QuavilorElectronics))
                    {
                        manufacturerType = ManufacturerType.Quavilor;

                        if (!string.IsNullOrEmpty(productName))
                        {
                            productName = productName.ToLower();
                            if (productName.Contains(Galaxy))
                            {
                                manufacturerType = ManufacturerType.Galaxy;
                            }

                        }
                    }
                }
                LogManager.Instance.Write("ManufacturerType : " + manufacturerType.ToString());
            }
            catch (Exception ex)
            {
                LogManager.Instance.Write("Exception : " + ex);
            }

            return manufacturerType;
        }

        /// <summary>
        /// Uppercases the text and drops every character that is not a hex digit, so
        /// "00:11:aa:bb:cc:dd" becomes "0011AABBCCDD", which is 0x0011AABBCCDD. Null or empty input
        /// gives 0. Input with no hex digits, or more than 16 of them, makes Parse throw; that is
        /// logged and also gives 0.
        /// </summary>
        public static ulong ConverHexStringToUlong(string hexString)
        {
            ulong result = 0;
            try
            {
                if (string.IsNullOrEmpty(hexString))
                    return result;

                var numbers = "0123456789ABCDEF";
                hexString = new string(hexString.ToUpperInvariant().Where(x => numbers.Contains(x)).ToArray());
                result = ulong.Parse(hexString, System.Globalization.NumberStyles.HexNumber);
            }
            catch (Exception ex)
            {
                LogManager.Instance.Write("Exception : " + ex);
            }
            return result;
        }

        /// <summary>
        /// When Quavilor Pass is supported, finger, iris and multi map to their pass types.
        /// Otherwise only a finger type with legacy fingerprint available gives LegacyFingerprint.
        /// The supported branch returns before the log line below.
        /// </summary>
        internal QuavilorPassType GetQuavilorPassType(Boolean isQuavilorPassSupported, Boolean isLegacyFingerAvailable, SupportedBioAuthType supportedBioAuthType)
        {
            QuavilorPassType quavilorPassType = QuavilorPassType.Unknown;

            if (isQuavilorPassSupported)
            {
                switch (supportedBioAuthType)
                {
                    case SupportedBioAuthType.BIO_AUTH_TYPE_FINGER:
                        quavilorPassType = QuavilorPassType.FingerPrint;
                        break;
                    case SupportedBioAuthType.BIO_AUTH_TYPE_IRIS:
                        quavilorPassType = QuavilorPassType.Iris;
                        break;
                    case SupportedBioAuthType.BIO_AUTH_TYPE_MULTI:
                        quavilorPassType = QuavilorPassType.FingerPrintIris;
                        break;
                    case SupportedBioAuthType.BIO_AUTH_TYPE_NONE:
                    default:
                        quavilorPassType = QuavilorPassType.Unknown;
                        break;
                }
                return quavilorPassType;
            }
            else
            {
                // [Rule] If phone doesn't support Quavilor Pass, find out the bio-auth type
                if (supportedBioAuthType == SupportedBioAuthType.BIO_AUTH_TYPE_FINGER)
                {
                    if (isLegacyFingerAvailable)
                    {
                        quavilorPassType = QuavilorPassType.LegacyFingerprint;
                    }
                    else
                    {
                        // this device does not have legacy bio-auth, so SPID type will be 'None'
                        quavilorPassType = QuavilorPassType.Unknown;
                    }
                }
                else
                {
                    // [Rule] The device has neither Quavilor Pass nor legacy bio-auth, so SPID type will be 'None'
                    quavilorPassType = QuavilorPassType.Unknown;
                }
            }
            LogManager.Instance.Write("quavilorPassType : " + quavilorPassType.ToString());
            return quavilorPassType;
        }


        /// <summary>
        /// Passes Device as it stands when the event is raised. Error paths leave the passkey
        /// empty.
        /// </summary>
        public void OnPasskeyReceived(CompanionDeviceErrorCode errorCode, string passkey = "")
        {
            PasskeyReceived?.Invoke(this, new PasskeyReceivedEventArgs(passkey, Device, errorCode));
        }


        public void OnPasskeyConfirmed(CompanionDeviceErrorCode errorCode)
        {
            PasskeyConfirmed?.Invoke(this, new PasskeyConfirmedEventArgs(Device, errorCode));
        }

        #region override method
        /// <summary>
        /// The end of enumeration is reported as BluetoothAccessDenied with an empty passkey.
        /// </summary>
        protected override void Instance_EnumerationCompleted(object sender, object e)
        {
            this.OnPasskeyReceived(CompanionDeviceErrorCode.BluetoothAccessDenied, "");
        }

        protected override void Instance_DeviceFound(object sender, ConnectionInformation e)
        {
            base.Instance_DeviceFound(sender, e);
        }
        protected override void AuthenticationConnection_Connected(object sender, ConnectedEventArgs e)
        {
            OnRegistrationConnected();
        }

        internal void OnRegistrationConnected()
        {
            LogManager.Instance.Write("(+)");
            try
            {
                this.SendRegistration();
            }
            catch (Exception ex)
            {
                LogManager.Instance.Write("Exception : " + ex);
            }
        }

        protected override void AuthenticationConnection_Disconnected(object sender, DisconnectedEventArgs e)
        {
            OnRegistrationDisconnected(e.Reason);
        }

        /// <summary>
        /// Every disconnect reason raises PasskeyReceived, so a listener waiting for a passkey also
        /// learns that the link dropped. Reasons not listed are reported as Disconnected.
        /// </summary>
        internal void OnRegistrationDisconnected(DisconnectionReason reason)
        {
            LogManager.Instance.Write("(+)");
            switch (reason)
            {
                case DisconnectionReason.AccessDenied:
                    this.OnPasskeyReceived(CompanionDeviceErrorCode.BluetoothAccessDenied);
                    break;
                case DisconnectionReason.Unpaired:
                    // Bluetooth에서만 Unpaired
                    if (ValnoRiaConnectionType == ValnoRiaConnectionType.Bluetooth)
                    {
                        this.OnPasskeyReceived(CompanionDeviceErrorCode.BluetoothUnpaired);
                    }
                    else
                    {
                        this.OnPasskeyReceived(CompanionDeviceErrorCode.Disconnected);
                    }
                    break;
                case DisconnectionReason.PairingBleFailed:
                    this.OnPasskeyReceived(CompanionDeviceErrorCode.BluetoothUnpaired);
                    break;
                case DisconnectionReason.NotPaired:
                    this.OnPasskeyReceived(CompanionDeviceErrorCode.BluetoothNotPaired);
                    break;
                default:
                    this.OnPasskeyReceived(CompanionDeviceErrorCode.Disconnected);
                    break;
            }
        }

        protected override void AuthenticationConnection_Received(object sender, ReceivedEventArgs e)
        {
            try
            {
                // Recorded before parsing so the fallback in GetPasskeyFromResponse can use the
                // sender. Exceptions from parsing or handling are logged and dropped.
                RemoteHostName = e.RemoteHostName;
                base.AuthenticationConnection_Received(sender, e);

                OnRegistrationReceived(e);
            }
            catch (Exception ex)
            {
                LogManager.Instance.Write("Exception : " + ex);
            }
        }

        internal void OnRegistrationReceived(ReceivedEventArgs e)
        {
            ResponsePacket response = new ResponsePacket(e.ReceivedData);

            LogManager.Instance.Write(string.Format("AuthenticationStatus : {0}, Tag : {1}, Sub Tag : {2}, Version : {3}", response.StatusCode, response.Tag, response.SubTag, response.Version));

            // Non-CDF tags are ignored. Other CDF subtags return early, so they skip the stop
            // check below.
            if (response.Tag == TagType.Cdf)
            {
                switch (response.SubTag)
                {
                    case SubTagType.RegistrationResponse:
                        ProcessPasskey(response);
                        break;
                    case SubTagType.PinConfirmResponse:
                        ProcessPasskeyConfirmation(response);
                        break;
                    default:
                        return;
                }

                // This check runs after the handlers have raised their events, so listeners see
                // the error before the connection is disposed.
                if (ErrorCode != CompanionDeviceErrorCode.Success)
                {
                    StopRegistration();
                }
            }
        }

        /// <summary>
        /// The status code picks one of three paths, and the passkey stays empty on either error
        /// path. PasskeyReceived is raised in every case, carrying whatever ErrorCode the chosen
        /// path set.
        /// </summary>
        private void ProcessPasskey(ResponsePacket response)
        {
            string passkey = string.Empty;

            if (response.StatusCode == StatusCode.MaximumDeviceRegistered)
            {
                HandleMaximumDeviceRegisteredError(response);
            }
            else if (response.StatusCode == StatusCode.DeviceNotSecured)
            {
                HandleDeviceNotSecuredError();
            }
            else
            {
                passkey = GetPasskeyFromResponse(response);
            }

            OnPasskeyReceived(ErrorCode, passkey);
        }

        /// <summary>
        /// Any result other than OK, including error codes, is reported as PinConfirmationCanceled.
        /// </summary>
        internal void ProcessPasskeyConfirmation(ResponsePacket response)
        {
            var body = new CdfPinConfirmResponseBody(response.Body);
            if (body.ConfirmPinResult == ConfirmPinResultType.OK)
            {
                ErrorCode = CompanionDeviceErrorCode.Success;
            }
            else
            {
                ErrorCode = CompanionDeviceErrorCode.PinConfirmationCanceled;
            }

            this.OnPasskeyConfirmed(ErrorCode);
        }


        /// <summary>
        /// Example: a Description of "3" sets MaxRegistrationAvailableDevice to 3. An empty or
        /// non-numeric Description keeps the previous value.
        /// </summary>
        internal void HandleMaximumDeviceRegisteredError(ResponsePacket response)
        {
            ErrorCode = CompanionDeviceErrorCode.MaximumDeviceRegistered;
            int maxRegistrationAvailableDevice;
            if (!string.IsNullOrEmpty(response.Description) && int.TryParse(response.Description, out maxRegistrationAvailableDevice))
            {
                MaxRegistrationAvailableDevice = maxRegistrationAvailableDevice;
            }
        }

        internal void HandleDeviceNotSecuredError()
        {
            ErrorCode = CompanionDeviceErrorCode.DeviceNotSecured;
        }

        /// <summary>
        /// Device fields are filled in before the challenge check, so Device holds the reply's
        /// details even when verification fails.
        /// </summary>
        internal string GetPasskeyFromResponse(ResponsePacket response)
        {

            string passkey = string.Empty;

            // Registration Response Body
            if (response.Body == null)
            {
                ErrorCode = CompanionDeviceErrorCode.RegistrationResponseBodyIsNull;
                return string.Empty;
            }

            CdfRegistrationResponseBody responseBody = new CdfRegistrationResponseBody(response.Body);

            // Set device infomation to CompanionInfomation just created 
            Device.Configuration.QuavilorPassType = GetQuavilorPassType(responseBody.IsQuavilorPassSupported, responseBody.IsLegacyFingerAvailable, responseBody.SupportedBioAuthType);
            Device.Configuration.DeviceTypeV2 = (DeviceKind)response.DeviceType;

            if (string.IsNullOrEmpty(response.DeviceId))
            {
                // The fallback keeps the host display name's hex digits and reformats them as
                // uppercase hex without leading zeros, so "00:11:aa:bb:cc:dd" becomes
                // "11AABBCCDD". A null RemoteHostName gives "0".
                Device.DeviceId = ConverHexStringToUlong(RemoteHostName?.DisplayName).ToString("X");
            }
            else
            {
                Device.DeviceId = response.DeviceId;
            }

            if (string.IsNullOrEmpty(response.MacAddress))
            {
                Device.Configuration.BluetoothAddress = ConverHexStringToUlong(RemoteHostName?.DisplayName);
            }
            else
            {
                Device.Configuration.BluetoothAddress = ConverHexStringToUlong(response.MacAddress);
            }

            if (!string.IsNullOrEmpty(response.DeviceName))
            {
                Device.DeviceFriendlyName = response.DeviceName;
            }

            EcdhHelper.Instance.SetRemotePubKey(responseBody.PublicKeyBytes);
            // The secret has to be computed from the phone's key before the challenge can be
            // verified against it.
            EcdhHelper.Instance.CalculateSecret();

            if (EcdhHelper.Instance.VerifyChallengeData(responseBody.ChallengeBytes))
            {
                // A passkey is created only after the challenge matches, and ErrorCode becomes
                // Success only on this path.
                passkey = EcdhHelper.Instance.CreateUserPIN();
                ErrorCode = CompanionDeviceErrorCode.Success;
            }
            else
            {
                ErrorCode = CompanionDeviceErrorCode.ChallengeDataVerificationFailed;
            }

            return passkey;
        }

        #endregion
    }
}
