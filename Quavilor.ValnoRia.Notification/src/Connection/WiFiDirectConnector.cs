#undef Log
#define Test

using System;
using System.Threading;
using System.Threading.Tasks;

using Windows.Devices.Enumeration;
using Windows.Devices.WiFiDirect;
using Windows.Networking;
using Windows.System.Threading;
using Quavilor.Foundation.Diagnostics;
using System.Collections.Generic;
using System.Linq;
using Quavilor.ValnoRia.Notification.Managers;
using Quavilor.ValnoRia.Notification.Data;
using Quavilor.ValnoRia.Notification.Sender;
using Quavilor.ValnoRia.Notification.Test;
#if Test
using Quavilor.ValnoRia.Notification.Test;
#endif

namespace Quavilor.ValnoRia.Notification.Connection
{
    public partial class WiFiDirectConnector
    {
        private readonly int TimeoutCheckDelay = 20000; // ms
        #region Retry Variables
        private readonly int RetryConnectDelay = 100; // ms
        private readonly int RetryForCancellationTokenConnectDelay = 3000; // ms
        private readonly string CancellationRequestedMessage = "CancellationRequested";
        private readonly int MaxRetryConnectCount = 10;
        #endregion

        #region Singleton
        private static WiFiDirectConnector instance;
        public static WiFiDirectConnector Instance
        {
            get
            {
                if (null == instance)
                {
                    instance = new WiFiDirectConnector();
                }
                return instance;
            }
        }
        #endregion

        #region Connection Information
        public string LocalHostName
        {
            get
            {
                return localHostName;
            }
        }   
        public string RemoteHostName
        {
            get
            {
                return remoteHostName;
            }
        }
        private string localHostName = string.Empty;
        private string remoteHostName = string.Empty;
        #endregion

        #region Connecting State Flags
        public bool IsWiFiDirectConnecting
        {
            get
            {
                return isWiFiDirectConnecting;
            }
            set
            {
                isWiFiDirectConnecting = value;
            }
        }

        public bool CanceledForConnecting
        {
            get
            {
                return canceledForConnecting;
            }
            set
            {
                canceledForConnecting = value;
            }
        }
        #endregion

        #region WiFiDirect Connectors
        private readonly string wiFiDirectInformationElements = "System.Devices.WiFiDirect.InformationElements";
        #endregion

        #region Event Handler
        /// <summary>
        /// Occurs when MobilePhone and PC are connected using WiFi Direct.
        /// </summary>
        public event EventHandler<WiFiDirectConnectedEventArgs> Connected;
        /// <summary>
        /// Occurs when WiFi Direct connection is disconnected.
        /// </summary>
        public event EventHandler<WiFiDirectDisconnectedEventArgs> Disconnected;
        public event EventHandler<WiFiDirectStatusChangedEventArgs> StatusChanged;
        #endregion 

        #region Internal Variables
        /// <summary>
        /// Synchronization object for thread safety
        /// </summary>
        private static readonly object initLock = new object();
        #endregion
        #region WiFi Direct device
        private bool isWiFiDirectConnecting = false;
        private bool canceledForConnecting = false;
        private WiFiDirectDevice wifiDirectDevice = null;
        private string remoteDeviceMacAddress = null;
        #endregion
        #region Disconnection Flags
        private bool isTimeoutTimerStopping = false;
        private bool isWiFiDirectDeviceDisposing = false;
        #endregion

        #region Retry for Connection
        private int retryCount = 0;

        private DeviceInformation currentDeviceInformation = null;
        #endregion

        private CancellationTokenSource connectCancellationTokenSource = null;

        private ThreadPoolTimer retryTimer = null;
        private ThreadPoolTimer timeoutCheckingTimer = null;
        #region WiFiDirect property
        private DeviceWatcher deviceWatcher = null;
        #endregion

        #region Event Methods
        private void OnConnected(string localHostName)
        {
            Task.Run(() =>
            {
                Connected?.Invoke(null, new WiFiDirectConnectedEventArgs(localHostName));
            });
        }

        private void OnDisconnected(WiFiDirectDisconnectReason reason)
        {
            Task.Run(() =>
            {
                Disconnected?.Invoke(null, new WiFiDirectDisconnectedEventArgs(reason));
            });
        }

        /// <summary>
        /// Calls when client or server mobilephone disconnected wi-fi direct connecting intentionally.
        /// </summary>
        /// <param name="status"></param>
        public async void OnStatusChanged(WiFiDirectStatus status)
        {
            if (IsConnected() && WiFiDirectStatus.ConnectionClosed == status)
            {
                await Deinitialize(WiFiDirectDisconnectReason.WiFiDirectStatusChangedFromPhone);
            }
            StatusChanged?.Invoke(null, new WiFiDirectStatusChangedEventArgs(status));
        }
        #endregion

        /// <summary>
        /// Connect WiFi Direct Async.
        /// </summary>
        /// <param name="deviceInformation">WiFi Direct Device Information</param>
        private async Task ConnectAsync(DeviceInformation deviceInformation)
        {
            await Task.Run(async () =>
            {
                try
                {
                    currentDeviceInformation = deviceInformation;

                    LogConnectingToDevice();

                    CheckCancellationRequested();

                    connectCancellationTokenSource = new CancellationTokenSource(TimeSpan.FromSeconds(30));

                    var ct = connectCancellationTokenSource.Token;
                    ct.ThrowIfCancellationRequested();

                    // https://social.msdn.microsoft.com/Forums/windowsapps/en-US/e52dc1ab-56b2-44c7-8b6c-da8373de56b0/problem-connecting-to-wifidirect-devices-using-getwifidirectdeviceselector-uwp
                    wifiDirectDevice = await WiFiDirectDevice.FromIdAsync(currentDeviceInformation.Id, GetWiFiDirectConnectionParams()).AsTask(connectCancellationTokenSource.Token);
                    wifiDirectDevice.ConnectionStatusChanged += OnWiFiDirectConnectionStatusChanged;

                    if (CheckCanceledForConnecting())
                    {
                        CloseWiFiDirectConnection();
                        return;
                    }
                    isWiFiDirectConnecting = false;

                    LogFromIdAsyncCompleted();

                    SetLocalAndRemoteAddress();

                    LogConnectionResult();

                    OnConnected(LocalHostName);
                }
                catch (TaskCanceledException e)
                {
                    await OnConnectAsyncTaskCanceled();
                }
                catch (Exception e)
                {
                    await OnConnectAsyncFailed(e);
                }
                finally
                {
                    DisposeConnectCancellationTokenSource();
                }
            });
        }

        private void LogConnectingToDevice()
        {
            LogManager.Instance.WriteConnectingToDevice(currentDeviceInformation.Name, currentDeviceInformation.Id, nameof(LogConnectingToDevice));
#if Test
            FileTransferTestLogger.Instance.AddTestLog("Connecting to " + currentDeviceInformation.Name + "...");
#endif
        }

        /// <summary>
        /// Returns WiFi Direct Connection parameters.
        /// </summary>
        private WiFiDirectConnectionParameters GetWiFiDirectConnectionParams()
        {
            var wiFiDirectConnectionParams = new WiFiDirectConnectionParameters();
            wiFiDirectConnectionParams.PreferredPairingProcedure = Windows.Devices.WiFiDirect.WiFiDirectPairingProcedure.GroupOwnerNegotiation;
            return wiFiDirectConnectionParams;
        }

        private void CheckCancellationRequested()
        {
            if (null == connectCancellationTokenSource)
            {
                return;
            }

            if (connectCancellationTokenSource.IsCancellationRequested)
            {
                LogManager.Instance.Write("In a previous connection, a cancellation token has been requested and is awaiting.");
                throw new InvalidOperationException(CancellationRequestedMessage);
            }
        }

        private async void OnWiFiDirectConnectionStatusChanged(WiFiDirectDevice sender, object arg)
        {
            LogManager.Instance.Write(string.Format("Status : {0}", sender.ConnectionStatus));
            if (WiFiDirectConnectionStatus.Disconnected == sender.ConnectionStatus)
            {
                await Deinitialize(WiFiDirectDisconnectReason.ConnectionStatusChanged);
            }
        }

        private void LogFromIdAsyncCompleted()
        {
            LogManager.Instance.Write("FromIdAsync Completed");
#if Test
            FileTransferTestLogger.Instance.AddTestLog("FromIdAsync Completed");
#endif
        }

        private void SetLocalAndRemoteAddress()
        {
            if (null == wifiDirectDevice)
            {
                return;
            }

            /// In this sample, a WifiDirect connection is assumed to have only one connection endpoint pair.
            IReadOnlyList<EndpointPair> endpointPairs = wifiDirectDevice.GetConnectionEndpointPairs();
            localHostName = endpointPairs[0].LocalHostName.ToString();
            remoteHostName = endpointPairs[0].RemoteHostName.ToString();
        }

        private void LogConnectionResult()
        {
            if (localHostName.Split('.').LastOrDefault<string>() == "1")
            {
                LogManager.Instance.Write("PC is a Group Owner");
            }
            else
            {
                LogManager.Instance.Write("Mobile is a Group Owner");
            }
            LogManager.Instance.WriteWiFiDirectConnectionResult(localHostName, remoteHostName);
        }

        private async Task OnConnectAsyncTaskCanceled()
        {
            LogManager.Instance.Write("Task Canceled");
            await ResetConnectAsync();
        }

        private async Task OnConnectAsyncFailed(Exception ex)
        {
            LogManager.Instance.Write("Exception : " + ex.Message);
            LogManager.Instance.Write(ex.StackTrace);
            await ResetConnectAsync();
            await DelayedRetryConnect(ex);
        }

        private async Task ResetConnectAsync()
        {
            if (null != wifiDirectDevice)
            {
                wifiDirectDevice.ConnectionStatusChanged -= OnWiFiDirectConnectionStatusChanged;
                wifiDirectDevice.Dispose();
                wifiDirectDevice = null;
            }

            isWiFiDirectConnecting = false;
            await UnpairWiFiDirectDevice(currentDeviceInformation);
        }

        private async Task DelayedRetryConnect(Exception ex)
        {
            if (ex is InvalidOperationException && ex.Message.Contains(CancellationRequestedMessage))
            {
                LogManager.Instance.Write("Cancellation Requested... It Will be retry after 3 sec.");
                await StartRetryConnectTimer(RetryForCancellationTokenConnectDelay);
                return;
            }
            
            await StartRetryConnectTimer(RetryConnectDelay);
        }

        private void DisposeConnectCancellationTokenSource()
        {
            if (null != connectCancellationTokenSource)
            {
                connectCancellationTokenSource.Dispose();
                connectCancellationTokenSource = null;
            }
        }

        /// <summary>
        /// Unpair WiFi Direct Device.
        /// Unpairing makes it possible to re-pair to fix the problem where the WiFi Direct
        /// connection is in a bad status by discarding connection information stored by the system and
        /// generating new connection information.
        /// </summary>
        /// <param name="deviceInformation">WiFi Direct Device Information</param>
        public async Task<bool> UnpairWiFiDirectDevice(DeviceInformation deviceInformation)
        {
            try
            {
                if (null == deviceInformation)
                {
                    return false;
                }

                // Returns status SUCCESS or Already Unpaired
                var result = await deviceInformation.Pairing.UnpairAsync();
                LogManager.Instance.Write(string.Format("Status: {0}", result.Status));
                if (result.Status == DeviceUnpairingResultStatus.Unpaired ||
                    result.Status == DeviceUnpairingResultStatus.AlreadyUnpaired)
                {
                    return true;
                }
            }
            catch (Exception e)
            {
                LogManager.Instance.Write(e.StackTrace);
                LogManager.Instance.Write(e.Message);
            }
            return false;
        }

        #region Retry Connect Timer
        private async Task StartRetryConnectTimer(int milliseconds)
        {
            await StopRetryConnectTimer();
            LogManager.Instance.Write("(+)");
            retryTimer = ThreadPoolTimer.CreateTimer(new TimerElapsedHandler(retryConnectTimer_tick), TimeSpan.FromMilliseconds(milliseconds));
        }

        private async Task StopRetryConnectTimer()
        {
            await Task.Run(() =>
            {
                try
                {
                    if (retryTimer != null)
                    {
                        LogManager.Instance.Write("(+)");
                        retryTimer.Cancel();
                        retryTimer = null;
                    }
                }
                catch (Exception e)
                {
                    LogManager.Instance.Write("Exception : " + e.Message);
                }
            });
        }

        private async void retryConnectTimer_tick(ThreadPoolTimer timer)
        {
            LogManager.Instance.Write("(+)");
            await StopRetryConnectTimer();
            await RetryConnect();
        }

        /// <summary>
        /// Start wait retry connecting timer.
        /// </summary>
        private async Task RetryConnect()
        {
            LogManager.Instance.Write("(+)");
#if Test
            ValnoRiaTestLocalSettings.WiFiDirectRetryCount++;
#endif
            retryCount++;

            if (!IsSessionConnected())
            {
                LogManager.Instance.Write("Canceled");
                await Deinitialize(WiFiDirectDisconnectReason.NotificationSessionDisconnected);
                return;
            }
            else if (CheckCanceledForConnecting())
            {
                return;
            }
            else if (retryCount >= MaxRetryConnectCount)
            {
                await Deinitialize(WiFiDirectDisconnectReason.ConnectionFailed);
            }
            else
            {
#if Test
                FileTransferTestLogger.Instance.AddTestLog("[WiFiDirectConnector][Retry]");
#endif
                FinishWiFiDirectConnection();
                await ConnectAsync(currentDeviceInformation);
            }
        }

        private bool IsSessionConnected()
        {
            LogManager.Instance.Write("(+)");
            var infos = AppServiceManager.NotificationSessionInfos;
            if (null == infos)
            {
                return false;
            }

            var isConnectedSession = infos.FirstOrDefault(x => x.IsConnected == true);
            if (null == isConnectedSession)
            {
                return false;
            }

            return true;
        }
        #endregion

        /// <summary>
        /// Returns if WiFi Direct Connection is connected now.
        /// </summary>
        public bool IsConnected()
        {
            if (null == wifiDirectDevice)
            {
                return false;
            }

            if (WiFiDirectConnectionStatus.Connected == wifiDirectDevice.ConnectionStatus
                && false == isWiFiDirectDeviceDisposing)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns if connecting or connected.
        /// </summary>
        public bool IsConnectingOrConnected()
        {
            if (IsConnected() || IsWiFiDirectConnecting)
            {
                return true;
            }
            return false;
        }

        private bool CheckCanceledForConnecting()
        {
            if (canceledForConnecting)
            {
                canceledForConnecting = false;
                LogManager.Instance.Write("The connection has already been canceled during connecting Wi-Fi Direct.");
                ResetInternalSettings();
                return true;
            }
            return false;
        }

        #region Timeout Checker Timer
        private async Task StartTimeoutCheckingTimer(int milliseconds)
        {
            await StopTimeoutCheckingTimer();
            LogManager.Instance.Write("(+)");
            timeoutCheckingTimer = ThreadPoolTimer.CreateTimer(new TimerElapsedHandler(timeoutCheckingTimer_Tick), TimeSpan.FromMilliseconds(milliseconds));
        }

        private async Task StopTimeoutCheckingTimer()
        {
            isTimeoutTimerStopping = true;
            await Task.Run(() => 
            {
                try
                {
                    if (timeoutCheckingTimer != null)
                    {
                        LogManager.Instance.Write("(+)");
                        timeoutCheckingTimer.Cancel();
                        timeoutCheckingTimer = null;
                    }
                }
                catch (Exception e)
                {
                    LogManager.Instance.Write("Exception : " + e.Message);
                }
            });
            isTimeoutTimerStopping = false;
        }

        /// <summary>
        /// Tick event handler for timeout.
        /// </summary>
        /// <param name="timer">Count down timer source</param>
        private async void timeoutCheckingTimer_Tick(ThreadPoolTimer timer)
        {
            LogManager.Instance.Write("Time Out");
            if (isTimeoutTimerStopping)
            {
                return;
            }

            StopTimeoutCheckingTimer();
            await Deinitialize(WiFiDirectDisconnectReason.InitializationFailed);
        }
        #endregion
    }
}
