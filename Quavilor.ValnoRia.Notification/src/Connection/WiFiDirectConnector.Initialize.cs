/*
 * Starts a connection in two phases. Initialize claims the connector under a lock, arms the 20 s
 * timeout and sends a start-member command over the flow session. StartWiFiDirectConnection later
 * stops that timeout, stops early if a cancel was recorded, stores the peer MAC address and starts
 * the device watcher, which re-arms the timeout.
 */
using Quavilor.Foundation.Diagnostics;
using Quavilor.ValnoRia.Notification.Managers;
using Quavilor.ValnoRia.Notification.Sender;
using System;
using System.Threading.Tasks;

namespace Quavilor.ValnoRia.Notification.Connection
{
    public partial class WiFiDirectConnector
    {
        internal async Task<bool> Initialize(bool isRetry = false)
        {
            LogManager.Instance.Write("(+)");

            // With isRetry the busy check is skipped, since the flag set by the first call would
            // make IsConnectingOrConnected return true.
            if (!isRetry)
            {
                // initLock is static, and the check and the flag set happen in one lock, so two
                // concurrent callers cannot both pass.
                lock (initLock)
                {
                    if (IsConnectingOrConnected())
                    {
                        LogManager.Instance.Write("Wi-Fi Direct is connecting or connected now.");
                        return false;
                    }
                    canceledForConnecting = false;
                    isWiFiDirectConnecting = true;
                }
            }

            StartTimeoutCheckingTimer(TimeoutCheckDelay);

            canceledForConnecting = false;
            await FlowSessionManager.Instance.SendFlowMessage(new SendWidiStartMemberCommand());

            return true;
        }

        internal async void StartWiFiDirectConnection(string remoteDeviceMacAddress)
        {
            LogManager.Instance.Write("(+)");

            StopTimeoutCheckingTimer();

            // CheckCanceledForConnecting clears the flag and resets the settings when it returns
            // true.
            if (CheckCanceledForConnecting())
            {
                return;
            }

            // With a null or empty address no watcher starts, and the timeout timer is already
            // stopped at this point.
            if (!string.IsNullOrEmpty(remoteDeviceMacAddress))
            {
                this.remoteDeviceMacAddress = remoteDeviceMacAddress;
                StartDeviceWatcher();
            }
        }
    }
}
