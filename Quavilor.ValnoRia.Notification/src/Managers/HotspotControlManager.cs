/*
 * Tracks the phone's mobile hotspot as seen from this PC, and drives enabling, joining, leaving
 * and disabling it. Start sends a control command over the flow session and marks Starting.
 * Connect then joins the announced network with retries, marks Connected and, after five seconds,
 * watches network status changes so that a lost link leads to Stop. SetStatus applies the phone's
 * reported support flag and may request a toast once until Reset. Stop handles a request made on
 * this side, which sends a disable command, differently from one the phone started. Every flag and
 * the SSID live on one lazily created instance.
 */
using Quavilor.Data.Parser;
using Quavilor.Foundation.Diagnostics;
using Quavilor.Network;
using Quavilor.ValnoRia.Analytics;
using Quavilor.ValnoRia.Analytics.Events;
using Quavilor.ValnoRia.Analytics.Events.NonUI;
using Quavilor.ValnoRia.Notification.Configuration;
using Quavilor.ValnoRia.Notification.Connection;
using Quavilor.ValnoRia.Notification.Data;
using Quavilor.ValnoRia.Notification.Messages;
using Quavilor.ValnoRia.Notification.Sender;
using System;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using Windows.Networking.Connectivity;
using Windows.System;
using Windows.System.Threading;

namespace Quavilor.ValnoRia.Notification.Managers
{
    public class HotspotControlManager
    {
        #region constants

        private const string MicrosoftLoopbackAdapter = "Microsoft Loopback Adapter";
        private const string Virtual = "virtual";
        private const string FalseString = "false";

        private const string WarningReasonNoPassword = "WarningNoPassword";

        private const string ValnoRiaHotspotProtocolPrefix = "sec-uap-valnoria:Hotspot";

        private const string ValnoRiaHotspotProtocolTagParameter = "Tag";

        #endregion

        #region static variable

        private static HotspotControlManager _instance;

        /// <summary>
        /// Serves both as the first retry count and as the limit, so RetryRequestShowToast makes at
        /// most two timed attempts: one 3 seconds after the call, then another 5 seconds later.
        /// </summary>
        private const int DefaultRetryShowToastCount = 1;

        /// <summary>
        /// TryConnect makes up to this many attempts, each followed by ConnectDelay milliseconds.
        /// </summary>
        private const int ConnectRetryCount = 3;

        private const int ConnectDelay = 1000;

        private const double FirstRetryRequestShowToastDelay = 3;

        private const double SecondRetryRequestShowToastDelay = 5;

        #endregion

        #region public properties

        /// <summary>
        /// Created on first access with no locking, so every caller shares the flags, status and
        /// SSID below.
        /// </summary>
        public static HotspotControlManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new HotspotControlManager();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Set when SetStatus requests the availability toast and cleared only by Reset, which
        /// limits that toast to once per reset.
        /// </summary>
        private bool hotspotToastShowed;

        /// <summary>
        /// True when Start asked only to enable the hotspot; Connect then returns without joining,
        /// leaving the status at Starting.
        /// </summary>
        private bool justEnableHotspot;

        /// <summary>
        /// True unless Start was forced; Connect then refuses an empty password and launches the
        /// warning instead.
        /// </summary>
        private bool checkPassword;

        private string latestConnectedHotspotSsid = "";

        public string LatestConnectedHotspotSsid
        {
            get
            {
                return latestConnectedHotspotSsid;
            }
            set
            {
                latestConnectedHotspotSsid = value;
            }
        }

        private HotspotStatus hotspotStatus = Data.HotspotStatus.Disconnected;

        public HotspotStatus HotspotStatus
        {
            get
            {
                return hotspotStatus;
            }
            set
            {
                // Analytics is written only on a real change, while the old value is still held,
                // so a move away from Connected can be told apart from a move into it.
                if (hotspotStatus != value)
                {
                    LogHotspotIsEnabledOrNotEvent(hotspotStatus, value);
                }

                hotspotStatus = value;
            }
        }

        private HotspotFailedReason hotspotFailedReason = HotspotFailedReason.None;

        public HotspotFailedReason HotspotFailedReason
        {
            get
            {
                // Read-once: the first read returns the stored reason and clears it, so a second
                // read returns None until a new failure is recorded.
                HotspotFailedReason reason = hotspotFailedReason;
                hotspotFailedReason = HotspotFailedReason.None;

                return reason;
            }
            set
            {
                LogManager.Instance.Write("set", "HotspotFailedReason");
                hotspotFailedReason = value;
            }
        }

        #endregion

        #region public methods

        /// <summary>
        /// Clears the toast flag and the session state. Setting HotspotStatus through the property
        /// still logs a disabled event if the hotspot was Connected. The Start flags are left as
        /// they were.
        /// </summary>
        public void Reset()
        {
            NetworkInformation.NetworkStatusChanged -= OnNetworkStatusChanged;

            hotspotToastShowed = false;
            HotspotStatus = Data.HotspotStatus.Disconnected;
            hotspotFailedReason = HotspotFailedReason.None;

            LatestConnectedHotspotSsid = "";
        }

        public async Task OnSessionClosed()
        {
            // While connected, the phone is told to disable the hotspot and Wi-Fi is dropped
            // without a session info update. OnDisabled then moves the status from Stopping to
            // Disconnected, unless it is Unsupported.
            if (HotspotStatus == Data.HotspotStatus.Connected)
            {
                await Stop(true, false);
            }

            OnDisabled(false);
        }

        /// <summary>
        /// Only the exact string "false" counts as unsupported; any other value, including null, is
        /// treated as supported. The remote status is only logged.
        /// </summary>
        internal async void SetStatus(string remoteHotspotStatus, string hotspotSupport)
        {
            LogManager.Instance.Write("Status : " + remoteHotspotStatus + ", Support : " + hotspotSupport);

            if (hotspotSupport == FalseString) // not supported
            {
                if (HotspotStatus == Data.HotspotStatus.Connected)
                {
                    // Not awaited. Its synchronous part already sets Disconnected through
                    // OnDisabled, so the Unsupported assignment below is the value that remains.
                    Stop(isSendToPhone: false);
                }
                HotspotStatus = Data.HotspotStatus.Unsupported;
            }
            else if (HotspotStatus != Data.HotspotStatus.Connected
                && HotspotStatus != Data.HotspotStatus.Starting) // supported
            {
                // A transition that is already in progress or an established connection is left
                // alone, so a status report cannot cancel Starting.
                HotspotStatus = Data.HotspotStatus.Disconnected;
            }

            // Checked after the update above, so the toast is requested only when the hotspot is
            // supported and ends up Disconnected.
            if (NeedToShowToast(hotspotSupport))
            {
                hotspotToastShowed = true;
                await ShowToast();
            }
        }

        private bool NeedToShowToast(string hotspotSupport)
        {
            return hotspotSupport != FalseString
                && !hotspotToastShowed
                && HotspotStatus == Data.HotspotStatus.Disconnected;
        }

        /// <summary>
        /// The checks run in this order and the first one that fails decides which popup is logged.
        /// True only when the warning was acknowledged, Wi-Fi Direct is idle and no internet
        /// connection exists.
        /// </summary>
        public async Task<bool> CheckHotspotAvailability()
        {
            if (!NotificationLocalSettings.IsMobileHotspotWarningMessageChecked)
            {
                LogManager.Instance.Write("Need Warning Popup");
                return false;
            }

            if (WiFiDirectConnector.Instance.IsConnected() || WiFiDirectConnector.Instance.IsWiFiDirectConnecting)
            {
                LogManager.Instance.Write("Need Wi-Fi Direct Popup");
                return false;
            }

            if (InternetConnectivity.IsInternetAvailable())
            {
                LogManager.Instance.Write("Need Other Network Popup");
                return false;
            }

            return true;
        }

        internal void OnDisabled(bool needUpdateNotificationInfo = true)
        {
            NetworkInformation.NetworkStatusChanged -= OnNetworkStatusChanged;

            // Unsupported is kept so that a later disable does not hide the lack of support.
            if (HotspotStatus != Data.HotspotStatus.Unsupported)
            {
                HotspotStatus = Data.HotspotStatus.Disconnected;
            }

            if (needUpdateNotificationInfo)
            {
                FlowSessionManager.Instance.UpdateNotificationSessionInfos();
            }
        }

        #endregion

        #region private methods

        /// <summary>
        /// Despite the region name, this is public. A warning launches the app by protocol URI.
        /// Otherwise a toast is sent at once if no network is usable, and if one is usable, timed
        /// retries are scheduled.
        /// </summary>
        public async Task ShowToast(bool warning = false, string reason = "")
        {
            if (warning)
            {
                await LaunchUriAsyncForHotspotWarning(reason);
            }
            else
            {
                if (await TryRequestShowToast()) return;
                await RetryRequestShowToast();
            }
        }

        private async Task LaunchUriAsyncForHotspotWarning(string reason)
        {
            // launching reason - To open ValnoRia !!!

            bool launched =
                await Launcher.LaunchUriAsync(
                    new Uri(ValnoRiaHotspotProtocolPrefix + '?' +
                            ValnoRiaHotspotProtocolTagParameter + '=' +
                            reason));

            LogManager.Instance.Write(string.Format("success : {0}", launched));
        }

        /// <summary>
        /// Sends only while IsNetworkAvailable is false, and the result tells the caller whether
        /// anything was sent.
        /// </summary>
        private async Task<bool> TryRequestShowToast()
        {
            if (IsNetworkAvailable() == false)
            {
                await RequestShowToast();

                return true;
            }

            return false;
        }

        private async Task RequestShowToast()
        {
            NotificationMessage message = new NotificationMessage.NotificationMessageBuilder()
                .SetPhoneName(NotificationConnection.DeviceName)
                .Build();

            await new NotificationMessageHandler(message).Handle();
        }

        private async Task RetryRequestShowToast(int count = DefaultRetryShowToastCount)
        {
            // Trace: the first call has count 1 and waits 3 seconds. If that attempt finds a
            // network, it recurses with count 2 and waits 5 seconds, and after that second attempt
            // it stops.
            double delay = count == DefaultRetryShowToastCount ? FirstRetryRequestShowToastDelay : SecondRetryRequestShowToastDelay;

            // The timer callback is not awaited, so this method returns as soon as the timer is
            // created.
            ThreadPoolTimer.CreateTimer(async (t) =>
            {
                if (await TryRequestShowToast()) return;

                if (count > DefaultRetryShowToastCount) return;

                await RetryRequestShowToast(++count);
            }, TimeSpan.FromSeconds(delay));
        }

        /// <summary>
        /// True only if an interface is Up, is neither a loopback nor a tunnel, has no "virtual" in
        /// its name or description, and is not the Microsoft loopback adapter. An Up adapter
        /// described as "Hyper-V Virtual Ethernet Adapter" is therefore skipped.
        /// </summary>
        public bool IsNetworkAvailable()
        {
            LogManager.Instance.Write("(+)");

            if (!NetworkInterface.GetIsNetworkAvailable())
            {
                LogManager.Instance.Write("There is no available network");
                return false;
            }

            LogManager.Instance.Write("Checking Network Interfaces...");

            NetworkInterface[] networkInterfaces = NetworkInterface.GetAllNetworkInterfaces();
            foreach (NetworkInterface networkInterface in networkInterfaces)
            {
                LogManager.Instance.Write("Name: " + networkInterface.Name);
                if (!IsNetworkUnavailableForStandardReason(networkInterface))
                {
                    LogManager.Instance.Write("OperationalStatus: " + networkInterface.OperationalStatus.ToString());
                    // If this card is a virtual network card, ignore it.
                    if (!IsVirtualCard(networkInterface) && !IsLoopbackAdapter(networkInterface.Description))
                    {
                        // If this card is a physical network card, that's good -- Device is connected to a network.
                        LogManager.Instance.Write("Network Available");

                        return true;
                    }
                }
            }
            // No physical network cards were found, so internet connection is not available.
            LogManager.Instance.Write("Network Unavailable");
            return false;
        }

        private bool IsNetworkUnavailableForStandardReason(NetworkInterface networkInterface)
        {
            return networkInterface.OperationalStatus != OperationalStatus.Up
                || networkInterface.NetworkInterfaceType == NetworkInterfaceType.Loopback
                || networkInterface.NetworkInterfaceType == NetworkInterfaceType.Tunnel;
        }

        private bool IsVirtualCard(NetworkInterface networkInterface)
        {
            // Case-insensitive substring match on both name and description, so "VirtualBox" also
            // matches.
            return networkInterface.Description.IndexOf(Virtual, StringComparison.OrdinalIgnoreCase) >= 0
                || networkInterface.Name.IndexOf(Virtual, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        private bool IsLoopbackAdapter(string description)
        {
            return description.Equals(MicrosoftLoopbackAdapter, StringComparison.OrdinalIgnoreCase);
        }


        /// <summary>
        /// Refused while Wi-Fi Direct is connected. The flags that Connect reads are set before
        /// anything is sent. With fromSession, the status becomes Starting, but no command is sent
        /// and the session info is not updated.
        /// </summary>
        internal async Task<bool> Start(bool connect, bool forceConnect, bool fromSession = false)
        {
            if (WiFiDirectConnector.Instance.IsConnected())
            {
                return false;
            }

            justEnableHotspot = !connect;
            checkPassword = !forceConnect;

            HotspotStatus = Data.HotspotStatus.Starting;

            if (fromSession)
            {
                return true;
            }

            await FlowSessionManager.Instance.SendFlowMessage(new SendHotspotControlCommand(connect, true));

            FlowSessionManager.Instance.UpdateNotificationSessionInfos();

            return true;
        }


        internal async Task Stop(bool isSendToPhone = true, bool needUpdateNotificationInfo = true)
        {
            // Stops a second call from sending another disable command while the first one is
            // still running.
            if (HotspotStatus == Data.HotspotStatus.Stopping)
            {
                return;
            }

            if (isSendToPhone)// From Windows
            {
                // Removing the handler first means the Wi-Fi disconnect below cannot re-enter Stop
                // through OnNetworkStatusChanged.
                NetworkInformation.NetworkStatusChanged -= OnNetworkStatusChanged; // Remove Handler

                await FlowSessionManager.Instance.SendFlowMessage(new SendHotspotControlCommand(false, true)); // Send ControlDisablingHotspot Message
                // Set only after the send finishes, and it stays Stopping until something else,
                // such as OnDisabled, changes it.
                HotspotStatus = Data.HotspotStatus.Stopping;

                await Disconnect(needUpdateNotificationInfo);
            }
            else // From Phone
            {
                // A stop that the phone started sends no command: OnDisabled removes the handler
                // and marks Disconnected right away.
                OnDisabled(false);

                await Disconnect(needUpdateNotificationInfo);
            }
        }

        private async Task Disconnect(bool needUpdateNotificationInfo)
        {
            // Uses the SSID recorded by Connect before it is cleared. An empty SSID is still
            // passed through.
            await WifiConnectionManager.Instance.Disconnect(latestConnectedHotspotSsid);

            latestConnectedHotspotSsid = "";

            if (needUpdateNotificationInfo)
            {
                FlowSessionManager.Instance.UpdateNotificationSessionInfos();
            }
        }

        public async Task Connect(string ssid, string mac, string pw)
        {
            // The warning toast is not awaited. The status stays Starting.
            if (checkPassword && string.IsNullOrEmpty(pw))
            {
                ShowToast(true, WarningReasonNoPassword);
                return;
            }

            // Cleared before the enable-only return, so a hotspot that was only enabled leaves no
            // SSID for Disconnect or for the connectivity check.
            LatestConnectedHotspotSsid = "";

            if (justEnableHotspot)
                return;

            try
            {
                if (!await TryConnect(ssid, mac, pw))
                {
                    UpdateConnectionFailed();
                    return;
                }

                // Recorded before Connected is set, so IsMobileHotspotConnected sees a matching
                // SSID once the status changes.
                LatestConnectedHotspotSsid = ssid;

                HotspotStatus = Data.HotspotStatus.Connected;

                FlowSessionManager.Instance.UpdateNotificationSessionInfos();

                RegisterNetworkStatusChanged();
            }
            catch (Exception ex)
            {
                LogManager.Instance.Write("Exception : " + ex.Message);
                UpdateConnectionFailed();
            }
        }

        /// <summary>
        /// Writes the fields directly, so the status change is not logged to analytics and the
        /// failure reason is not logged either. The reason stays until the next read of
        /// HotspotFailedReason.
        /// </summary>
        private void UpdateConnectionFailed()
        {
            hotspotStatus = Data.HotspotStatus.Disconnected;
            hotspotFailedReason = HotspotFailedReason.ConnectionFailed;
            FlowSessionManager.Instance.UpdateNotificationSessionInfos();
        }

        /// <summary>
        /// The delay follows every attempt, including a successful one. Success on the first try
        /// still takes at least 1 second, and three failures take at least 3 seconds plus the
        /// connect time.
        /// </summary>
        private async Task<bool> TryConnect(string ssid, string mac, string pw)
        {
            int count = ConnectRetryCount;
            bool isConnected = false;

            while (!isConnected && count > 0)
            {
                isConnected = await WifiConnectionManager.Instance.Connect(ssid, mac, pw);

                count--;

                await Task.Delay(ConnectDelay);
            }

            return isConnected;
        }

        private void RegisterNetworkStatusChanged()
        {
            // After waiting 5 seconds, a link that is already lost stops the hotspot at once.
            // Otherwise the handler is attached, with -= before += so that repeated calls never
            // attach it twice.
            ThreadPoolTimer.CreateTimer(async (t) =>
            {
                if (StopIfDisconnected()) return;
                NetworkInformation.NetworkStatusChanged -= OnNetworkStatusChanged;
                NetworkInformation.NetworkStatusChanged += OnNetworkStatusChanged;
            }, TimeSpan.FromSeconds(5));
        }

        private void OnNetworkStatusChanged(object sender)
        {
            StopIfDisconnected();
        }

        private bool StopIfDisconnected()
        {
            if (!IsMobileHotspotConnected())
            {
                // Not awaited, and treated as a stop that the phone started, so no disable command
                // is sent.
                Stop(false);
                return true;
            }
            return false;
        }

        private bool IsMobileHotspotConnected()
        {
            LogManager.Instance.Write("(+)");

            // Reports a lost link only when the status is Connected, an SSID is recorded, and that
            // profile has no internet connection. Any other state counts as connected, so nothing
            // is stopped.
            if (!InternetConnectivity.IsInternetConnectedFromProfileName(latestConnectedHotspotSsid) &&
                (HotspotStatus == Data.HotspotStatus.Connected && !string.IsNullOrEmpty(latestConnectedHotspotSsid)))
            {
                LogManager.Instance.Write("Mobile hotspot is disconnected");

                return false;
            }

            return true;
        }

        /// <summary>
        /// Entering Connected logs an enabled event and leaving Connected logs a disabled event,
        /// each tagged with the authenticated device's type as an int. Other transitions log
        /// nothing.
        /// </summary>
        private void LogHotspotIsEnabledOrNotEvent(HotspotStatus oldStatus, HotspotStatus newStatus)
        {
            if (newStatus == Data.HotspotStatus.Connected)
            {
                ValnoRiaAnalytics.Log(new HotspotEnabledEventLog()
                    .AddConnectionType((int)Settings.Authentication.AuthenticationLocalSettings.AuthenticatedDevice.DeviceType));
            }
            else if (oldStatus == Data.HotspotStatus.Connected)
            {
                ValnoRiaAnalytics.Log(new HotspotDisabledEventLog()
                    .AddConnectionType((int)Settings.Authentication.AuthenticationLocalSettings.AuthenticatedDevice.DeviceType));
            }
        }

        #endregion
    }
}
