using Quavilor.Data;
using Quavilor.Devices.Bluetooth;
using Quavilor.Foundation.Diagnostics;
using Quavilor.ValnoRia.Authentication.Connection;
using Quavilor.ValnoRia.Authentication.Protocol;
using Quavilor.ValnoRia.Connection;
using Quavilor.ValnoRia.Connection.Bluetooth;
using Quavilor.ValnoRia.Connection.Udp;
using Quavilor.ValnoRia.Security.Cipher;
using Quavilor.ValnoRia.Settings;
using Quavilor.ValnoRia.Settings.Authentication;
using Quavilor.ValnoRia.Version;
using Quavilor.Security.ExchangeActiveSyncProvisioning;
using System;
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading.Tasks;
using Windows.Devices.Bluetooth;
using Windows.Foundation;
using Windows.Networking;
using Windows.Networking.Sockets;
using Windows.Security.Cryptography;
using Windows.Security.Cryptography.Core;
using Windows.Security.Cryptography.DataProtection;
using Windows.Storage.Streams;
using Windows.System.Threading;

namespace Quavilor.ValnoRia.Authentication.Identity
{
    public partial class AuthenticationManager
    {
        /// <summary>
        /// 기기 인증에 사용하는 Operation 값.
        /// </summary>
        private const string AuthenticationCDFOperation = "AuthCDF";

        /// <summary>
        /// Authentication Connection.
        /// </summary>
        protected AuthenticationConnection authenticationConnection;

        /// <summary>
        /// Local Device의 Session Key.
        /// </summary>
        private byte[] localSessionKey;

        /// <summary>
        /// Companion Device의 Session Key.
        /// </summary>
        private byte[] remoteSessionKey;

        /// <summary>
        /// Session Nonce.
        /// </summary>
        private byte[] nonceSk;

        /// <summary>
        /// 인증 패킷을 Encrypt/Decrypt 시 사용할 SessionCipher.
        /// </summary>
        private SessionCipher sessionCipher;

        /// <summary>
        /// Usb 연결 시 2500ms 동안 Usb 연결이 되지 않을 경우 기본 Port 로 Usb 연결을 시도하기 위해 사용하는 Timer.
        /// </summary>
        private ThreadPoolTimer usbUdpSearchingTimer;

        /// <summary>
        /// 인증에 사용하는 Bluetooth RFCOMM PC Trigger UUID
        /// </summary>
        public Guid RfcommPcTriggerUuid { get => Guid.Parse("BD3C76F3-8572-4687-B392-0FE5BDEFE643"); }

        /// <summary>
        /// 인증에 사용하는 Bluetooth RFCOMM Phone Trigger UUID
        /// </summary>
        public Guid RfcommPhoneTriggerUuid { get => Guid.Parse("2C6A4FD9-C020-485D-9910-78A28D885932"); }
        
        /// <summary>
        /// 인증이 완료된 경우 발생하는 Event.
        /// </summary>
        public event TypedEventHandler<AuthenticationManager, AuthenticationCompletedEventArgs> AuthenticationCompleted;

        /// <summary>
        /// 인증을 진행 중인 Companion Device For SecurityFramework 정보 반환.
        /// </summary>
        public CompanionDeviceInfo Device
        {
            get; protected set;
        }

        /// <summary>
        /// 기기 연결을 하기 위해 사용하는 연결 수단  ValnoRiaSettings.ValnoRiaConnectionType.
        /// </summary>
        public ValnoRiaConnectionType ValnoRiaConnectionType
        {
            get; protected set;
        }

        /// <summary>
        /// 인증 종류 사용자가 직접 인앱을 시작했는지(기존 소프트웨어 인증), OOBE에서 인증하는 종류인지(신규 소프트웨어 인증) 여부 값, 새로운 펌웨어에서는 modeType 으로 사용하고 있으나, 앱에서는 기존 방식으로 사용함.
        /// </summary>
        public AuthenticationKind AuthenticationKind
        {
            get; protected set;
        }

        /// <summary>
        /// Local Device 의 이름을 반환.
        /// </summary>
        public static string LocalDeviceName { get; private set; } = LocalDeviceInformation.GetLocalDeviceName();

        /// <summary>
        /// Local Device 의 Id 를 반환.
        /// </summary>
        public static string LocalDeviceId { get; private set; } = LocalDeviceInformation.GetLocalSystemId();

        /// <summary>
        /// AuthenticationManager의 새로운 Instance 를 초기화 하여 반환.
        /// </summary>
        /// <param name="deviceId">인증을 수행할 Device 의 Id</param>
        /// <param name="authenticationKind">인증 방식</param>
        /// <returns>AuthenticationManager Instance</returns>
        public static AuthenticationManager Create(string deviceId, AuthenticationKind authenticationKind)
        {
            // FirstOrDefault yields null when no registered companion has this id. Device then
            // stays unset and StartAuthentication returns without raising any event.
            return Create(AuthenticationLocalSettings.FindCompanionDevices().FirstOrDefault(x => x.DeviceId == deviceId), authenticationKind);
        }

        /// <summary>
        /// AuthenticationManager의 새로운 Instance 를 초기화 하여 반환.
        /// </summary>
        /// <param name="device">인증을 수행할 Device</param>
        /// <param name="authenticationKind">인증 방식</param>
        /// <returns>AuthenticationManager Instance</returns>
        public static AuthenticationManager Create(CompanionDeviceInfo device, AuthenticationKind authenticationKind)
        {
            AuthenticationManager instance = new AuthenticationManager();
            // The connection type is copied once at creation. Later changes to ValnoRiaSettings do
            // not affect this instance; only SetValnoRiaConnectionType does.
            instance.ValnoRiaConnectionType = ValnoRiaSettings.ValnoRiaConnectionType;

            if (device != null)
            {
                LogManager.Instance.WriteDeviceId(device.DeviceId);
                instance.Device = device;
            }

            instance.AuthenticationKind = authenticationKind;

            return instance;
        }

        /// <summary>
        /// AuthenticationManager 생성자.
        /// </summary>
        protected AuthenticationManager()
        {
        }

        /// <summary>
        /// 인증 절차를 시작.
        /// </summary>
        public void StartAuthentication()
        {
            LogManager.Instance.Write("(+)");

            // With no Device there is nothing to connect to. The method returns without raising
            // AuthenticationCompleted, so callers get no result.
            if (Device == null)
            {
                return;
            }

            // The connection must exist before any Connect call below, because every connect path
            // goes through this field.
            authenticationConnection = CreateAuthenticationConnection();

            // Any type other than Bluetooth or Wifi is handled as USB.
            if (this.ValnoRiaConnectionType == ValnoRiaConnectionType.Bluetooth)
            {
                ConnectBluetooth(Device.Configuration.BluetoothAddress);
            }
            else if (this.ValnoRiaConnectionType == ValnoRiaConnectionType.WiFi)
            {
                StartConnectWiFi(Device.DeviceId);
            }
            else
            {
                StartConnectUsb(Device.DeviceId);
            }
        }

        /// <summary>
        /// 인증 절차를 종료.
        /// </summary>
        public void StopAuthentication()
        {
            LogManager.Instance.Write("(+)");

            // Both steps check for null, so StopAuthentication can be called repeatedly. It is
            // called from several completion paths.
            DisposeAuthenticationConnection();
            StopUdpWatcher();
        }

        /// <summary>
        /// AuthenticationConnection 객체를 생성.
        /// </summary>
        /// <returns>AuthenticationConnection 객체</returns>
        protected AuthenticationConnection CreateAuthenticationConnection()
        {
            AuthenticationConnection authenticationConnection = new AuthenticationConnection();
            // Every handler attached here must also be detached in
            // DisposeAuthenticationConnection. Otherwise a disposed connection can still call into
            // this manager.
            authenticationConnection.Received += AuthenticationConnection_Received;
            authenticationConnection.Connected += AuthenticationConnection_Connected;
            authenticationConnection.Disconnected += AuthenticationConnection_Disconnected;

            return authenticationConnection;
        }

        /// <summary>
        /// AuthenticationConnection 객체를 dispose하고, Event Handler 를 제거.
        /// </summary>
        private void DisposeAuthenticationConnection()
        {
            if (authenticationConnection == null)
            {
                return;
            }

            // Handlers are removed before Dispose, so events raised while disposing do not
            // re-enter the manager.
            authenticationConnection.Received -= AuthenticationConnection_Received;
            authenticationConnection.Connected -= AuthenticationConnection_Connected;
            authenticationConnection.Disconnected -= AuthenticationConnection_Disconnected;

            authenticationConnection.Dispose();
            authenticationConnection = null;
        }

        /// <summary>
        /// AuthenticationConnection의 Connected Event에 대한 Event handler.
        /// </summary>
        /// <param name="sender">Connected를 호출한 AuthenticationConnection 객체</param>
        /// <param name="e">ConnectedEventArgs</param>
        protected virtual async void AuthenticationConnection_Connected(object sender, ConnectedEventArgs e)
        {
            OnConnected(e);
        }

        /// <summary>
        /// AuthenticationConnection의 Connected Event에 대한 Event handler 기능.
        /// </summary>
        /// <param name="e">OnConnectedEventArgs</param>
        internal void OnConnected(ConnectedEventArgs e)
        {
            LogManager.Instance.Write("(+)");

            try
            {
                if (this.Device == null)
                {
                    // Device is null when no registered device was supplied. It is then resolved
                    // from the peer's Bluetooth address. If nothing matches it stays null, and the
                    // request step reports NoRegisteredDevice.
                    ulong bluetoothAddress = RegistrationManager.ConverHexStringToUlong(e.RemoteHostName.DisplayName);
                    string deviceId = BluetoothInformation.GetDeviceIdFromBluetoothAddress(bluetoothAddress);

                    CompanionDeviceInfo device = AuthenticationLocalSettings.FindCompanionDevices().FirstOrDefault(x => { return x.DeviceId == deviceId; });
                    
                    Device = device;
                }

                // The request is sent only after the transport reports connected. Nonces and
                // session key are generated fresh on every connect.
                SendAuthentication();
            }
            catch (Exception ex)
            {
                LogManager.Instance.Write("Exception : " + ex);
            }
        }

        /// <summary>
        /// Companion Device 에 인증 요청 Packet을 보냄.
        /// </summary>
        public async void SendAuthentication()
        {
            LogManager.Instance.Write("(+)");

            try
            {
                // This is async void, so this catch is the only place its exceptions are observed.
                CdfAuthenticationRequestBody requestBody = await CreateAuthenticationRequestBodyAsync();

                if (requestBody == null)
                {
                    // Request creation may already have raised its own completion code, such as
                    // NoRegisteredDevice. SendPacketIsNull is then raised after it for the same
                    // attempt.
                    OnAuthenticationCompleted(CompanionDeviceErrorCode.SendPacketIsNull);

                    return;
                }

                SendRequestPacket(requestBody);
            }
            catch (Exception ex)
            {
                LogManager.Instance.Write("Exception : " + ex);
            }
        }

        /// <summary>
        /// Authentication 에 필요한 정보를 담고 있는 AuthenticationBody 를 생성.
        /// </summary>
        /// <returns>AuthenticationRequestBody 객체</returns>
        private async Task<CdfAuthenticationRequestBody> CreateAuthenticationRequestBodyAsync()
        {
            LogManager.Instance.Write("(+)");

            CdfAuthenticationRequestBody requestBody = null;

            if (Device == null)
            {
                OnAuthenticationCompleted(CompanionDeviceErrorCode.NoRegisteredDevice);

                return null;
            }

            // The service nonce is 32 random bytes, created fresh for each request.
            requestBody = await CreateInAppAuthenticationRequestBodyAsync(CryptographicBuffer.GenerateRandom(32));

            if (requestBody == null)
            {
                return null;
            }

            // The request flags depend on AuthenticationKind. This step can also change
            // AuthenticationKind, so it runs once, after the body is built.
            UpdateAuthenticationRequestBody(requestBody);

            return requestBody;
        }

        /// <summary>
        /// 인앱 인증 시 인증 처리에 필요한 request body 를 생성
        /// </summary>
        /// <param name="svcNonc"> service nonce 값</param>
        /// <returns> 인증 처리에 필요한 request body</returns>
        internal async Task<CdfAuthenticationRequestBody> CreateInAppAuthenticationRequestBodyAsync(IBuffer svcNonc)
        {
            LogManager.Instance.Write("(+)");

            CdfAuthenticationRequestBody authenticationRequestBody = null;

            try
            {
                if (Device == null)
                {
                    OnAuthenticationCompleted(CompanionDeviceErrorCode.NoRegisteredDevice);
                    LogManager.Instance.Write("No Registered Device");

                    return null;
                }

                // If unprotecting throws, the catch below returns null without raising an event.
                // SendAuthentication then reports SendPacketIsNull.
                IBuffer authKey = await GetDecryptedAuthKey();

                if (authKey == null)
                {
                    OnAuthenticationCompleted(CompanionDeviceErrorCode.DecryptionFailed);
                    LogManager.Instance.Write("Decryption Failed");

                    return null;
                }

                authenticationRequestBody = GetInAppAuthenticationRequestBodyAsync(svcNonc, authKey);

                LogManager.Instance.Write("Authentication Started");
            }
            catch (Exception e)
            {
                LogManager.Instance.Write("Exception : " + e);
            }

            return authenticationRequestBody;
        }

        /// <summary>
        /// Protected 기능으로 Protect 되어 있는 AuthKey 를 Unprotect 하여 반환.
        /// </summary>
        /// <returns>AuthKey</returns>
        private async Task<IBuffer> GetDecryptedAuthKey()
        {
            if (Device != null)
            {
                LogManager.Instance.Write("DPAPI Authentication");

                // The stored AuthKey is protected with DPAPI for the current Windows user. A blob
                // protected for another user or machine cannot be unprotected here.
                DataProtectionProvider dataProtectionProvider = new DataProtectionProvider("LOCAL=user");

                IBuffer protectedAuthKey = Device.Configuration.AuthKey.AsBuffer();

                IBuffer unprotectedAuthKey = await dataProtectionProvider.UnprotectAsync(protectedAuthKey);

                return unprotectedAuthKey;
            }

            return null;
        }

        /// <summary>
        /// 인앱 인증 시 인증 처리에 필요한 authentication request body 를 반환
        /// </summary>
        /// <param name="svcNonc"> Service Nonce </param>
        /// <param name="authKey"> 인증에 사용할 authKey</param>
        /// <returns> 인증 처리에 필요한 authentication request body</returns>
        internal CdfAuthenticationRequestBody GetInAppAuthenticationRequestBodyAsync(IBuffer svcNonc, IBuffer authKey)
        {
            IBuffer nonceSk = CryptographicBuffer.GenerateRandom(32);
            IBuffer nonceDk = CryptographicBuffer.GenerateRandom(32);
            // HMAC-SHA256 under the unprotected AuthKey, over the three 32-byte nonces joined into
            // 96 bytes. The result is 32 bytes.
            IBuffer deviceHmac = CryptographicEngine.Sign(GetCryptoAuthKey(authKey), GetNonceAllForInAppAuthentication(svcNonc, nonceSk, nonceDk));

            // Side effect: this sets localSessionKey and sessionCipher. The phone's encrypted
            // session key in the response is decrypted with this same cipher. A newer request
            // replaces both, so only the reply to the latest request can be decrypted.
            byte[] encryptedSessionKey = GetEncryptedSessionKey(authKey);

            CdfAuthenticationRequestBody authenticationRequestBody = new CdfAuthenticationRequestBody(svcNonc.ToArray(), nonceSk.ToArray(), nonceDk.ToArray(), deviceHmac.ToArray(), encryptedSessionKey);

            // The field keeps the session nonce sent in this request. Verification appends it after
            // the phone's device HMAC, so it must survive until the response arrives.
            this.nonceSk = nonceSk.ToArray();

            return authenticationRequestBody;
        }

        /// <summary>
        /// service nonce, device nonce, session nonce 를 이어 붙인 값을 반환
        /// </summary>
        private IBuffer GetNonceAllForInAppAuthentication(IBuffer svcNonc, IBuffer nonceSk, IBuffer nonceDk)
        {
            // The buffer holds the three inputs back to back. With 32-byte nonces that is 96
            // bytes.
            IBuffer nonceAll = new byte[svcNonc.Length + nonceSk.Length + nonceDk.Length].AsBuffer();

            // Layout with 32-byte inputs: service nonce at 0, third argument at 32, second
            // argument at 64. The phone must join the nonces in the same order, or the HMACs
            // differ.
            svcNonc.CopyTo(0, nonceAll, 0, svcNonc.Length);
            nonceDk.CopyTo(0, nonceAll, svcNonc.Length, nonceDk.Length);
            nonceSk.CopyTo(0, nonceAll, svcNonc.Length + nonceDk.Length, nonceSk.Length);

            return nonceAll;
        }

        /// <summary>
        /// LocalDevice 의 Session Key 를 생성하여 반환.
        /// </summary>
        /// <param name="authKey">protected 되지 않은 authKey</param>
        /// <returns>Encrypt 된 Session Key</returns>
        private byte[] GetEncryptedSessionKey(IBuffer authKey)
        {
            // The session key is 32 random bytes. AuthKey is used directly as the AES key, so its
            // length must be a valid AES key size (16, 24 or 32 bytes).
            localSessionKey = CryptographicBuffer.GenerateRandom(32).ToArray();
            sessionCipher = new AesCbcPkcs5PaddingCipher(authKey.ToArray());

            return sessionCipher.EncryptData(localSessionKey);
        }

        /// <summary>
        /// 인증 Request 후 인증 절차에서 필요한 정보가 업데이트 되어야 하는 경우 AuthenticationRequestBody 를 수정.
        /// </summary>
        /// <param name="authenticationRequestBody">수정이 필요한 AuthenticationRequestBody 객체</param>
        internal void UpdateAuthenticationRequestBody(CdfAuthenticationRequestBody authenticationRequestBody)
        {
            if (authenticationRequestBody == null)
            {
                return;
            }

            // Register sends an enroll request. The kind stays Register for later requests.
            if (AuthenticationKind == AuthenticationKind.Register)
            {
                authenticationRequestBody.IsEnrollRequest = true;
            }

            if (AuthenticationKind == AuthenticationKind.InAppForChangingConnectionMethod)
            {
                authenticationRequestBody.IsChangeMethodRequest = true;
                // The change-method flag applies to one request only. Resetting the kind to InApp
                // means a reconnect sends a plain in-app request.
                AuthenticationKind = AuthenticationKind.InApp;
            }
        }

        /// <summary>
        /// Companion Device 에 인증 요청 Packet을 보냄.
        /// </summary>
        /// <param name="requestBody">인증 요청 Packet 의 Body 객체</param>
        internal void SendRequestPacket(CdfAuthenticationRequestBody requestBody)
        {
            RequestPacket requestPacket = null;

            // The system id is read again for each packet rather than taken from the cached
            // LocalDeviceId.
            string localDeviceId = LocalDeviceInformation.GetLocalSystemId();

            // The packet carries this PC's id, Bluetooth address, name and flow version. The phone
            // relies on these to identify the sender.
            requestPacket = new RequestPacket(TagType.Cdf, SubTagType.AuthenticationRequest, AuthenticationCDFOperation, requestBody, localDeviceId, ValnoRiaSettings.LocalBluetoothAddress, LocalDeviceName, AuthenticationVersion.Create().GetPCVersion());

            SendPacket(requestPacket.ToCommandBytes());
        }

        /// <summary>
        /// Companion Device(Peer)에 Packet을 보냄
        /// </summary>
        /// <param name="commandBytes">보낼 Packet 정보를 담고 있는 Command Byte Array 객체</param>
        protected async void SendPacket(byte[] commandBytes)
        {
            await SendPacketAsync(commandBytes);
        }

        /// <summary>
        /// Companion Device(Peer)에 Packet을 보냄
        /// </summary>
        /// <param name="commandBytes">보낼 Packet 정보를 담고 있는 Command Byte Array 객체</param>
        protected async Task SendPacketAsync(byte[] commandBytes)
        {
            // Null bytes end the attempt with SendPacketIsNull. A missing connection drops the
            // packet silently with no event.
            if (!IsPossibleToSendPacket(commandBytes))
            {
                return;
            }

            await authenticationConnection.SendPacketAsync(commandBytes);
        }

        /// <summary>
        /// authenticationConnection 이 Null 인지, PacketBytes 가 Null 인지 판단하고 packetBytes 가 Null 이라면 OnAuthenticationCompleted 에 SendPacketIsNull code 전달 후 StopAuthentication
        /// </summary>
        /// <param name="commandBytes">전달할 Packet 정보를 담고 있는 Command Byte Array 객체</param>
        /// <returns>전달할 Packet 이 Null 이면 반환</returns>
        internal bool IsPossibleToSendPacket(byte[] commandBytes)
        {
            if ( commandBytes==null )
            {
                LogManager.Instance.Write("Request Packet is NULL.");

                OnAuthenticationCompleted(CompanionDeviceErrorCode.SendPacketIsNull);

                // StopAuthentication disposes the connection. After this point any later send is
                // dropped by the null-connection check.
                StopAuthentication();

                return false;
            }

            if ( authenticationConnection == null )
            {
                LogManager.Instance.Write("connection is NULL.");

                return false;
            }

            return true;
        }

        /// <summary>
        ///  AuthenticationConnection의 Disconnected Event에 대한 Event handler
        /// </summary>
        /// <param name="sender">Disconnected를 호출한 AuthenticationConnection 객체</param>
        /// <param name="e">DisconnectedEventArgs</param>
        protected virtual void AuthenticationConnection_Disconnected(object sender, DisconnectedEventArgs e)
        {
            OnDisconnected(e);
        }

        /// <summary>
        /// AuthenticationConnection의 Disconnected Event에 대한 Event handler 기능.
        /// </summary>
        /// <param name="e">OnDisconnectedEventArgs</param>
        internal void OnDisconnected(DisconnectedEventArgs e)
        {
            LogManager.Instance.Write("(+)");

            DisconnectionReason disconnectionReason = e.Reason;

            // Transport failure reasons are mapped to error codes. Reasons not listed fall back to
            // Disconnected.
            switch (disconnectionReason)
            {
                case DisconnectionReason.AccessDenied:
                    OnAuthenticationCompleted(CompanionDeviceErrorCode.BluetoothAccessDenied);
                    break;
                case DisconnectionReason.Unpaired:
                    // Unpaired is a Bluetooth-specific failure only on Bluetooth. On Wi-Fi or USB
                    // it is reported as a plain disconnect.
                    if (ValnoRiaConnectionType == ValnoRiaConnectionType.Bluetooth)
                    {
                        OnAuthenticationCompleted(CompanionDeviceErrorCode.BluetoothUnpaired);
                    }
                    else
                    {
                        OnAuthenticationCompleted(CompanionDeviceErrorCode.Disconnected);
                    }
                    break;
                case DisconnectionReason.PairingBleFailed:
                    OnAuthenticationCompleted(CompanionDeviceErrorCode.BluetoothUnpaired);
                    break;
                case DisconnectionReason.NotPaired:
                    OnAuthenticationCompleted(CompanionDeviceErrorCode.BluetoothNotPaired);
                    break;
                default:
                    OnAuthenticationCompleted(CompanionDeviceErrorCode.Disconnected);
                    break;
            }

            // Every disconnect ends the attempt, after its code has been reported.
            StopAuthentication();
        }

        /// <summary>
        /// AuthenticationConnection의 Received Event에 대한 Event handler.
        /// </summary>
        /// <param name="sender">Received를 호출한 AuthenticationConnection 객체</param>
        /// <param name="e">ReceivedEventArgs</param>
        protected virtual async void AuthenticationConnection_Received(object sender, ReceivedEventArgs e)
        {
            await OnReceived(e);
        }

        /// <summary>
        /// AuthenticationConnection의 Received Event에 대한 Event handler 기능.
        /// </summary>
        /// <param name="e">OnReceivedEventArgs</param>
        internal async Task OnReceived(ReceivedEventArgs e)
        {
            try
            {
                ResponsePacket responsePacket = new ResponsePacket(e.ReceivedData);

                LogManager.Instance.Write(string.Format("AuthenticationStatus : {0}, ", responsePacket.StatusCode) + string.Format("Tag : {0}, Sub Tag : {1}, Version : {2}", responsePacket.Tag, responsePacket.SubTag, responsePacket.Version));

                // Packets with another tag or sub-tag are ignored. The connection stays open to
                // wait for the authentication response.
                if (responsePacket.Tag != TagType.Cdf)
                {
                    return;
                }

                if (responsePacket.SubTag != SubTagType.AuthenticationResponse)
                {
                    return;
                }

                // The result is raised before teardown. StopAuthentication then closes the
                // connection whatever the outcome.
                OnAuthenticationCompleted(await GetCompanionDeviceErrorCode(e, responsePacket));
                StopAuthentication();
            }
            catch (Exception ex)
            {
                LogManager.Instance.Write("Exception : " + ex);
            }
        }

        /// <summary>
        /// AuthenticationResponseBody의 ErrorCode 값에 따라 CompanionDeviceErrorCode 값을 결정하고 반환.
        /// </summary>
        /// <param name="e">인증 Response 를 수신한 ReceivedEventArgs 객체</param>
        /// <param name="response">전달할 Body 를 담고 있는 ResponsePacket 객체</param>
        /// <returns>CompanionDeviceErrorCode 객체</returns>
        internal async Task<CompanionDeviceErrorCode> GetCompanionDeviceErrorCode(ReceivedEventArgs e, ResponsePacket response)
        {
            CdfAuthenticationResponseBody responseBody = new CdfAuthenticationResponseBody(response.Body);

            LogManager.Instance.Write("AuthenticationResponse ErrorCode : " + responseBody.ErrorCode.ToString());

            if ( CdfAuthenticationResultType.OK == responseBody.ErrorCode )
            {
                // Order matters here. The remote session key must be decrypted before
                // SaveAuthenticationInfo, because the stored session key needs both halves.
                SetPhoneDeviceName(response);

                SetRemoteSessionKey(responseBody);

                CompanionDeviceErrorCode errorCode = await VerifyAuthenticationAsync(responseBody.DkHmacBuffer, responseBody.SkHmacBuffer);
                // Connection details are saved only when the HMAC check succeeds. Any other result
                // leaves stored settings unchanged.
                if ( errorCode == CompanionDeviceErrorCode.Success )
                {
                    SaveAuthenticationInfo(e, response);
                }

                return errorCode;
            }
            else if (CdfAuthenticationResultType.CDF_AUTH_ERRORCODE_DEVICE_DELETED == responseBody.ErrorCode)
            {
                // A DeviceId in the response that differs from ours gives ToBeDeletedOnPeer. A
                // matching id means the peer has already removed this PC.
                if( response.DeviceId != Device.DeviceId )
                    return CompanionDeviceErrorCode.ToBeDeletedOnPeer;

                return CompanionDeviceErrorCode.RemovedOnPeer;
            }
            else if (CdfAuthenticationResultType.CDF_AUTH_ERRORCODE_HMAC_INVALID == responseBody.ErrorCode)
            {
                return CompanionDeviceErrorCode.HmacInvalid;
            }
            else if (CdfAuthenticationResultType.CDF_AUTH_ERRORCODE_DEVICE_NOT_SECURED == responseBody.ErrorCode )
            {
              return CompanionDeviceErrorCode.DeviceNotSecured;
            }

            // Any error code not handled above is reported as UserCanceled.
            return CompanionDeviceErrorCode.UserCanceled;
        }

        /// <summary>
        /// 인증 Response Packet 에 DeviceName 이 설정되어 있는 경우 Phone 의 DeviceName 을 업데이트 합니다.
        /// </summary>
        /// <param name="response">인증 Response Packet</param>
        internal void SetPhoneDeviceName(ResponsePacket response)
        {
            // A friendly name already stored for the device takes priority over the name in the
            // response. When both are empty, PhoneDeviceName is left unchanged.
            if (!string.IsNullOrEmpty(Device.DeviceFriendlyName))
            {
                ValnoRiaSettings.PhoneDeviceName = Device.DeviceFriendlyName;
            }
            else if (!string.IsNullOrEmpty(response.DeviceName))
            {
                ValnoRiaSettings.PhoneDeviceName = response.DeviceName;
            }
        }

        /// <summary>
        /// Device 의 Session Key 를 복호화 하여 설정.
        /// </summary>
        /// <param name="responseBody">인증 Response Packet 의 Body</param>
        internal void SetRemoteSessionKey(CdfAuthenticationResponseBody responseBody)
        {
            // With no encrypted key in the body, remoteSessionKey keeps its previous value. That
            // value may be null.
            if (responseBody.EncryptedSessionKeyBytes == null)
            {
                return;
            }

            // Without a cipher from the request step, this yields null instead of throwing.
            remoteSessionKey = sessionCipher?.DecryptData(responseBody.EncryptedSessionKeyBytes);
        }

        /// <summary>
        /// 인증 절차를 종료하기 전 마지막으로 DeviceHmac, SessionHmac 값을 검증.
        /// </summary>
        /// <param name="deviceHmac">Companion Device peer의 DeviceHmac</param>
        /// <param name="sessionHmac">Companion Device peer의 SessionHmac</param>
        /// <returns>검증 결과</returns>
        internal async Task<CompanionDeviceErrorCode> VerifyAuthenticationAsync(IBuffer deviceHmac, IBuffer sessionHmac)
        {
            try
            {
                byte[] sessionKey = GetSessionKey();
                // A missing nonce means no request was built by this instance. The result is
                // Unknown rather than a verification attempt.
                if (nonceSk == null)
                {
                    return CompanionDeviceErrorCode.Unknown;
                }

                // The expected session HMAC is built from the phone's device HMAC plus our stored
                // nonce. It is then compared with the phone's session HMAC.
                IBuffer generatedHmacSk = await GetGeneratedHmacSk(deviceHmac);
                CompanionDeviceErrorCode verifyAuthenticationResult = GetVerifyAuthenticationResult(generatedHmacSk, sessionHmac);

                return verifyAuthenticationResult;
            }
            catch (Exception e)
            {
                LogManager.Instance.Write("Exception : " + e);
            }

            // Any exception, including a failed AuthKey unprotect, results in Unknown.
            return CompanionDeviceErrorCode.Unknown;
        }

        /// <summary>
        /// 인증 성공, 실패 결과 반환.
        /// </summary>
        /// <param name="generatedHmacSk">LocalDevice peer(현재 보고 있는 기기)의 SessionHmac</param>
        /// <param name="sessionHmac">Companion Device peer의 SessionHmac</param>
        /// <returns>인증 성공, 실패 결과</returns>
        internal CompanionDeviceErrorCode GetVerifyAuthenticationResult(IBuffer generatedHmacSk, IBuffer sessionHmac)
        {
            LogManager.Instance.Write("DPAPI Authentication");

            // Success requires the two buffers to be equal in both length and content.
            if (CryptographicBuffer.Compare(generatedHmacSk, sessionHmac))
            {
                return CompanionDeviceErrorCode.Success;
            }
            else
            {
                LogManager.Instance.Write("DPAPI Authentication Failed");

                return CompanionDeviceErrorCode.AuthenticationFailed;
            }
        }

        /// <summary>
        /// 인증 성공 시 정보를 AuthenticationLocalSettings에 저장.
        /// </summary>
        /// <param name="e">인증 성공 시 수신한 ReceivedEventArgs</param>
        /// <param name="response">인증 성공 시 수신한 AuthenticationResponse 객체</param>
        internal void SaveAuthenticationInfo(ReceivedEventArgs e, ResponsePacket response)
        {
            string localAddress = GetLocalAddress(e);
            LogManager.Instance.WriteLocalAddress(localAddress);

            AuthenticationLocalSettings.LastConnectedDeviceId = Device.DeviceId;
            // If either session-key half is missing, GetSessionKey returns null and null is stored
            // as the session key.
            AuthenticationLocalSettings.AuthenticatedDevice = new AuthenticatedDeviceInfo(Device.DeviceId, localAddress, GetRemoteAddress(e), GetSessionKey(), response.GetDeviceType());
            // The peer's protocol version is kept, so later sessions target the version the phone
            // answered with.
            AuthenticationLocalSettings.TargetAuthenticationProtocolVersion = response.Version;
        }

        /// <summary>
        /// Local Device 의 세션 키를 반환.
        /// </summary>
        private byte[] GetSessionKey()
        {
            // Both halves are required. With either one missing there is no combined key.
            if (remoteSessionKey == null || localSessionKey == null)
            {
                return null;
            }

            return SessionKeyGenerator.CreateSessionKey(remoteSessionKey, localSessionKey);
        }

        /// <summary>
        /// 상대 인증 기기의 DeviceHmac 을 받아 Local Device 의 SessionHmac 을 생성 반환.
        /// </summary>
        /// <param name="deviceHmac">상대 인증 기기의 DeviceHmac</param>
        /// <returns>LocalDevice 의 SessionHmac</returns>
        private async Task<IBuffer> GetGeneratedHmacSk(IBuffer deviceHmac)
        {
            // AuthKey is unprotected again here. A failure throws into VerifyAuthenticationAsync,
            // which returns Unknown.
            IBuffer authKey = await GetDecryptedAuthKey();

            return CryptographicEngine.Sign(GetCryptoAuthKey(authKey), GetNonceAllForVerifyAuthentication(deviceHmac));
        }

        /// <summary>
        /// protected 되어 있지 않은 authKey 를 받아 SessionHmac 에 필요한 CryptographicKey 값을 반환.
        /// </summary>
        /// <param name="authKey">protected 되지 않은 authKey</param>
        /// <returns>SessionKey 값</returns>
        private CryptographicKey GetCryptoAuthKey(IBuffer authKey)
        {
            return MacAlgorithmProvider.OpenAlgorithm(MacAlgorithmNames.HmacSha256).CreateKey(authKey);
        }

        /// <summary>
        /// 상대 기기의 DeviceHmac 과 세션 키를 합쳐서 반환.
        /// </summary>
        /// <param name="deviceHmac">상대 기기의 DeviceHmac</param>
        /// <returns>상대 기기의 DeviceHmac 과 세션 키를 합친 값</returns>
        internal IBuffer GetNonceAllForVerifyAuthentication(IBuffer deviceHmac)
        {
            // Layout is the device HMAC first, then the stored nonce. With a 32-byte HMAC and a
            // 32-byte nonce the total is 64 bytes.
            IBuffer nonceAll = new byte[deviceHmac.Length + this.nonceSk.Length].AsBuffer();
            deviceHmac.CopyTo(0, nonceAll, 0, deviceHmac.Length);
            this.nonceSk.CopyTo(0, nonceAll, deviceHmac.Length, nonceSk.Length);

            return nonceAll;
        }

        /// <summary>
        /// 인증 상대 기기의 Local Address 를 반환.
        /// </summary>
        /// <param name="e">ReceivedEventArgs</param>
        /// <returns>상대 기기의 Local Address</returns>
        internal string GetLocalAddress(ReceivedEventArgs e)
        {
            if (this.ValnoRiaConnectionType != ValnoRiaConnectionType.Bluetooth)
            {
                // Over Wi-Fi and USB the host name is used as given, such as an IP address.
                return e.LocalHostName.DisplayName;
            }
            else
            {
                // Bluetooth addresses are normalized to uppercase hex without leading zeros. For
                // example, 0x0A1B becomes "A1B".
                return RegistrationManager.ConverHexStringToUlong(e.LocalHostName.DisplayName).ToString("X");
            }
        }

        /// <summary>
        /// 인증 상대 기기의 Remote Address 를 반환.
        /// </summary>
        /// <param name="e">ReceivedEventArgs</param>
        /// <returns>상대 기기의 Remote Address</returns>
        internal string GetRemoteAddress(ReceivedEventArgs e)
        {
            if (this.ValnoRiaConnectionType != ValnoRiaConnectionType.Bluetooth)
            {
                return e.RemoteHostName.DisplayName;
            }
            else
            {
                // This uses the same normalization as the local address, so stored pairs are
                // compared in one format.
                return RegistrationManager.ConverHexStringToUlong(e.RemoteHostName.DisplayName).ToString("X");
            }
        }

        /// <summary>
        /// 기기의 DeviceFriendlyName 제거.
        /// </summary>
        internal void SetEmptyDeviceFriendlyName()
        {
            if (Device != null)
            {
                Device.DeviceFriendlyName = string.Empty;
            }
        }
    }
}
