using System;
using System.Threading.Tasks;
using Windows.Devices.Bluetooth;
using Windows.Devices.Enumeration;
using Windows.Networking;
using Windows.Networking.Sockets;
using Windows.System.Threading;
using Quavilor.Foundation.Diagnostics;
using Quavilor.ValnoRia.Authentication.Connection;
using Quavilor.ValnoRia.Connection;
using Quavilor.ValnoRia.Connection.Bluetooth;
using Quavilor.ValnoRia.Connection.Udp;
using Quavilor.ValnoRia.Settings;
using Quavilor.ValnoRia.Settings.Authentication;

namespace Quavilor.ValnoRia.Authentication.Identity
{
    public partial class AuthenticationManager
    {
        /// <summary>
        /// Bluetooth Address 를 사용하여 상대 기기로 Bluetooth 연결을 시작.
        /// </summary>
        /// <param name="bluetoothAddress">Bluetooth 주소</param>
        protected async void ConnectBluetooth(ulong bluetoothAddress)
        {
            LogManager.Instance.WriteBluetoothAddress(bluetoothAddress.ToString());

            try
            {
                HostName hostName = await GetBluetoothHostName(bluetoothAddress);

                ConnectBluetoothFromHostName(hostName);
            }
            catch (Exception ex)
            {
                LogManager.Instance.WriteException(ex);
            }
        }

        /// <summary>
        /// HostName 을 사용하여 Bluetooth 연결을 시작.
        /// </summary>
        /// <param name="hostName">상대 기기의 HostName</param>
        internal void ConnectBluetoothFromHostName(HostName hostName)
        {
            if (hostName != null)
            {
                // RFCOMM service names take the UUID in braces. Guid's default format gives
                // "{xxxxxxxx-xxxx-...}".
                string serviceName = "{" + RfcommPcTriggerUuid + "}";
                LogManager.Instance.WriteHostName(string.Format("{0}", hostName));

                // The link requires Bluetooth encryption with authentication, so it depends on an
                // existing pairing.
                authenticationConnection.Connect(hostName, serviceName, SocketProtectionLevel.BluetoothEncryptionWithAuthentication, false, false);
            }
        }

        /// <summary>
        /// GetBluetoothHostName by async.
        /// </summary>
        /// <param name="bluetoothAddress">블루투스 주소</param>
        /// <returns>HostName</returns>
        private async Task<HostName> GetBluetoothHostName(ulong bluetoothAddress)
        {
            DeviceInformation instance = await BluetoothConnection.GetBluetoothDeviceInformation(bluetoothAddress);

            // A device missing from enumeration is reported as not paired. The null host name then
            // makes ConnectBluetoothFromHostName do nothing.
            if (instance == null)
            {
                OnAuthenticationCompleted(CompanionDeviceErrorCode.BluetoothNotPaired);

                return null;
            }

            BluetoothDevice bluetoothDevice = await BluetoothDevice.FromIdAsync(instance.Id);

            return GetBluetoothHostNameFromBluetoothDevice(bluetoothDevice);
        }

        /// <summary>
        /// BluetoothDevice 로부터 Bluetooth HostName 을 반환.
        /// </summary>
        /// <param name="bluetoothDevice">연결할 Bluetooth Device</param>
        /// <returns>연결할 Bluetooth HostName</returns>
        internal HostName GetBluetoothHostNameFromBluetoothDevice(BluetoothDevice bluetoothDevice)
        {
            if (bluetoothDevice == null)
            {
                // A null device from FromIdAsync is reported as access denied. No connection is
                // attempted.
                OnAuthenticationCompleted(CompanionDeviceErrorCode.BluetoothAccessDenied);

                return null;
            }

            return bluetoothDevice.HostName;
        }

        /// <summary>
        /// Wifi 연결 시작.
        /// </summary>
        /// <param name="deviceId">연결할 상대 기기의 DeviceId</param>
        protected void StartConnectWiFi(string deviceId)
        {
            LogManager.Instance.WriteDeviceId(deviceId);

            try
            {
                // An empty target IP leaves the watcher unrestricted by address. USB passes the
                // loopback address instead.
                StartUdpWatcher(deviceId, string.Empty);
            }
            catch (Exception e)
            {
                LogManager.Instance.WriteException(e);
            }
        }

        /// <summary>
        /// Usb 연결 시작.
        /// </summary>
        /// <param name="deviceId">연결할 상대 기기의 DeviceId</param>
        protected void StartConnectUsb(string deviceId)
        {
            LogManager.Instance.WriteDeviceId(deviceId);

            try
            {
                StartUdpWatcher(deviceId, "127.0.0.1");
                // The fallback timer starts only for USB. It is cancelled when the watcher is
                // stopped.
                StartUsbUdpSearchingTimer();
            }
            catch (Exception e)
            {
                LogManager.Instance.WriteException(e);
            }
        }

        /// <summary>
        /// Udp Watcher 시작.
        /// </summary>
        /// <param name="deviceId">연결할 상대 기기의 DeviceId</param>
        /// <param name="targetIp">연결할 상대 기기의 Ip</param>
        protected void StartUdpWatcher(string deviceId, string targetIp)
        {
            LogManager.Instance.WriteDeviceIdAndTargetIp(deviceId, targetIp);

            // UdpConnection is a shared instance. Handlers added here must be removed in
            // StopUdpWatcher, or other managers' events reach this one.
            UdpConnection.Instance.DeviceFound += Instance_DeviceFound;
            UdpConnection.Instance.EnumerationCompleted += Instance_EnumerationCompleted;

            UdpConnection.Instance.StartSpecificDeviceWatcher(deviceId, targetIp, 2, 10);
        }

        /// <summary>
        /// Udp Watcher 종료.
        /// </summary>
        protected void StopUdpWatcher()
        {
            // The watcher is keyed by DeviceId, so cleanup runs only when Device is set. The USB
            // timer is stopped either way.
            if (Device != null)
            {
                UdpConnection.Instance.StopSpecificDeviceWatcher(Device.DeviceId);

                UdpConnection.Instance.DeviceFound -= Instance_DeviceFound;
                UdpConnection.Instance.EnumerationCompleted -= Instance_EnumerationCompleted;
            }

            StopUsbUdpSearchingTimer();
        }

        /// <summary>
        /// 2500ms 동안 Usb 연결이 되지 않을 경우 기본 Port 로 Usb 연결을 시도하기 위해 Timer 를 시작.
        /// </summary>
        private void StartUsbUdpSearchingTimer()
        {
            LogManager.Instance.Write("(+)");

            // Any earlier timer is cancelled first, so at most one default-port fallback can fire.
            StopUsbUdpSearchingTimer();

            // The fallback runs after 2500 ms unless StopUdpWatcher cancels it first, for example
            // on device found or authentication stop.
            usbUdpSearchingTimer = ThreadPoolTimer.CreateTimer(async (c) =>
            {
                LogManager.Instance.Write("TimeOut");

                //CreateTimer 는 따로 Dispatcher 를 사용하지 않고 ThreadPool Thread 를 사용합니다.
                try
                {
                    await ConnectUsbWithDefaultPort();
                }
                catch (Exception ex)
                {
                    LogManager.Instance.WriteException(ex);
                }
            }, TimeSpan.FromMilliseconds(2500));
        }

        /// <summary>
        /// 기본 Port 로 Usb 연결을 시도하기 위해 사용하던 Timer 정지.
        /// </summary>
        private void StopUsbUdpSearchingTimer()
        {
            LogManager.Instance.Write("(+)");

            if (usbUdpSearchingTimer != null)
            {
                usbUdpSearchingTimer.Cancel();
                usbUdpSearchingTimer = null;
            }
        }

        /// <summary>
        /// 인증 결과를 반환.
        /// </summary>
        /// <param name="errorCode">인증할 Device의 ErrorCode</param>
        private void OnAuthenticationCompleted(CompanionDeviceErrorCode errorCode)
        {
            LogManager.Instance.Write("Error Code : " + errorCode.ToString());

            // The event args carry Device, which can be null when no device was resolved.
            AuthenticationCompleted?.Invoke(this, new AuthenticationCompletedEventArgs(this.Device, errorCode));
        }

        /// <summary>
        /// Register or GetInfo BroadCast 에서 Watcher 가 인증에 필요한 상대 기기의 정보를 찾지 못하고 종료되었을 경우에 대한 EventHandler.
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">EventArgs</param>
        protected virtual void Instance_EnumerationCompleted(object sender, object e)
        {
            OnEnumerationCompleted();
        }

        /// <summary>
        /// Register or GetInfo BroadCast 에서 Watcher 가 인증에 필요한 상대 기기의 정보를 찾지 못하고 종료되었을 경우 - 인증 실패 및 인증 정보 제거.
        /// </summary>
        internal void OnEnumerationCompleted()
        {
            LogManager.Instance.Write("(+)");

            OnAuthenticationCompleted(CompanionDeviceErrorCode.DnssdEnumerationFailed);
            StopAuthentication();
        }

        /// <summary>
        /// Register or GetInfo BroadCast 에서 Watcher 가 인증에 필요한 상대 기기를 찾았을 경우에 대한 EventHandler.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">Event arguments containing information about the packet source and content.</param>
        protected virtual async void Instance_DeviceFound(object sender, ConnectionInformation e)
        {
            OnDeviceFound(e);
        }

        /// <summary>
        /// Register or GetInfo BroadCast 에서 Watcher 가 인증에 필요한 상대 기기를 찾았을 경우 - 상대 기기의 연결 방식에 따라 연결 시도.
        /// </summary>
        /// <param name="e">ConnectionInformation</param>
        internal async void OnDeviceFound(ConnectionInformation e)
        {
            LogManager.Instance.WriteDeviceId(e?.DeviceId);

            try
            {
                // The watcher is stopped first, so only the first match is handled. This also
                // cancels the USB fallback timer.
                StopUdpWatcher();

                if (Device == null || e == null)
                {
                    return;
                }

                // On USB, a peer with a different DeviceId is reported as WrongUsbOpened. No
                // connection follows and the attempt is not stopped here.
                if (Device.DeviceId != e.DeviceId && ValnoRiaConnectionType == ValnoRiaConnectionType.Usb)
                {
                    OnAuthenticationCompleted(CompanionDeviceErrorCode.WrongUsbOpened);
                    return;
                }

                if (authenticationConnection == null)
                {
                    return;
                }

                // An already connected transport is left as it is, so a late discovery does not
                // restart the connection.
                if (authenticationConnection.IsConnected)
                {
                    return;
                }

                authenticationConnection.Dispose();

                if (this.ValnoRiaConnectionType == ValnoRiaConnectionType.WiFi)
                {
                    ConnectWiFi(e);
                }
                else
                {
                    await ConnectUsb(e);
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.WriteException(ex);
            }
        }

        /// <summary>
        /// Wifi 연결 진행.
        /// </summary>
        /// <param name="e">ConnectionInformation</param>
        private void ConnectWiFi(ConnectionInformation e)
        {
            ValnoRiaSettings.NotificationPortNumber = e.NotificationPortNumber;
            authenticationConnection?.Connect(new HostName(e.RemoteAddress), e.PortNumber.ToString(), SocketProtectionLevel.PlainSocket, true, false);
        }

        /// <summary>
        /// Usb 연결 진행.
        /// </summary>
        /// <param name="e">ConnectionInformation</param>
        private async Task ConnectUsb(ConnectionInformation e)
        {
            // The authentication port is stored before the 100 ms delay. The notification port and
            // the connect follow after it.
            ValnoRiaSettings.AuthenticationPortNumber = e.PortNumber;

            await Task.Delay(100);

            ValnoRiaSettings.NotificationPortNumber = e.NotificationPortNumber;
            // USB traffic always goes to loopback. Only the port number comes from discovery.
            authenticationConnection?.Connect(new HostName("127.0.0.1"), e.PortNumber.ToString(), SocketProtectionLevel.PlainSocket, true, false);
        }

        /// <summary>
        /// 기본 설정한 Port 번호로 Usb 연결 진행.
        /// </summary>
        private async Task ConnectUsbWithDefaultPort()
        {
            // These fixed ports are used when discovery does not answer within 2500 ms: 45921 for
            // authentication and 45922 for notifications.
            ValnoRiaSettings.AuthenticationPortNumber = ValnoRiaSettings.DefaultAuthenticationPortNumber;

            await Task.Delay(100);

            ValnoRiaSettings.NotificationPortNumber = ValnoRiaSettings.DefaultNotificationPortNumber;
            authenticationConnection.Connect(new HostName("127.0.0.1"), ValnoRiaSettings.AuthenticationPortNumber.ToString(), SocketProtectionLevel.PlainSocket, true, false);
        }

        /// <summary>
        /// ValnoRiaConnectionType 설정.
        /// </summary>
        /// <param name="type">ValnoRiaConnectionType</param>
        internal void SetValnoRiaConnectionType(ValnoRiaConnectionType type)
        {
            ValnoRiaConnectionType = type;
        }

        /// <summary>
        /// AuthenticationConnection Connect 상태 설정.
        /// </summary>
        internal void SetAuthenticationConnectionConnected()
        {
            authenticationConnection?.SetIsConnected();
        }
    }
}
