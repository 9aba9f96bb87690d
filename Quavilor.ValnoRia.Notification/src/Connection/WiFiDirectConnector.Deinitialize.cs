/*
 * Tears down a Wi-Fi Direct attempt or connection. It stops the timeout timer, cancels any connect
 * still in flight and stops the retry timer. It then closes the watcher and device on a background
 * task and may tell the phone to stop its member role. Finally it clears the per-connection fields
 * and raises Disconnected. The timeout tick, device and phone status changes, and retry exhaustion
 * all end here.
 */
using Quavilor.Foundation.Diagnostics;
using System;
using System.Threading.Tasks;

using Quavilor.ValnoRia.Notification.Managers;
using Quavilor.ValnoRia.Notification.Data;
using Quavilor.ValnoRia.Notification.Sender;

namespace Quavilor.ValnoRia.Notification.Connection
{
    public partial class WiFiDirectConnector
    {
        #region WiFiDirect Disconnection

        public async Task Deinitialize(WiFiDirectDisconnectReason reason = WiFiDirectDisconnectReason.None)
        {
            LogManager.Instance.Write(string.Format("Reason : {0}", reason));
            LogManager.Instance.WriteMessage("===================================");
            // The flag is true while StopTimeoutCheckingTimer runs. The timeout tick calls that
            // method without awaiting it, so the timer can already be stopping when the tick
            // reaches this point.
            if (!isTimeoutTimerStopping)
            {
                await StopTimeoutCheckingTimer();
            }
            // Cancelling the token aborts a pending FromIdAsync inside ConnectAsync.
            CancelConnect();
            await StopRetryConnectTimer();

            // This task is not awaited, so ResetInternalSettings and OnDisconnected can run before
            // the watcher and device are closed.
            Task.Run(async () =>
            {
                FinishWiFiDirectConnection();
            });

            if (WiFiDirectDisconnectReason.WiFiDirectStatusChangedFromPhone != reason
                && WiFiDirectDisconnectReason.WidiStopOwnerCommandReceived != reason
                && HotspotStatus.Connected != HotspotControlManager.Instance.HotspotStatus)
            {
                /// widi stop owner 명령을 받은 경우 인터넷 D2 종료가 이미 수행된 상태이므로 경우는 제외
                Task.Run(async () =>
                {
                    // Sent without awaiting, so Deinitialize does not wait for delivery or see
                    // send errors.
                    await FlowSessionManager.Instance.SendFlowMessage(new SendWidiStopMemberCommand());
                });
            }

            ResetInternalSettings();
            // The Disconnected event is raised on the thread pool with a null sender.
            OnDisconnected(reason);
            LogManager.Instance.WriteMessage("===================================");
        }

        /// <summary>
        /// Cancel WiFi Direct Connecting if process is still running.
        /// </summary>
        public void CancelConnect()
        {
            // When no connect is running, the source is null because ConnectAsync's finally
            // disposes it and clears the field, so nothing is cancelled.
            try
            {
                if (null != connectCancellationTokenSource)
                {
                    LogManager.Instance.Write("Try Cancel");
                    // Cancel(true) rethrows the first exception from a registered callback. The
                    // catch logs it so that Deinitialize can continue.
                    connectCancellationTokenSource.Cancel(true);
                }
            }
            catch (Exception e)
            {
                LogManager.Instance.Write("Exception : " + e.Message);
            }
        }

        /// <summary>
        /// Close and Dispose WiFi Direct Connection.
        /// </summary>
        public void FinishWiFiDirectConnection()
        {
            LogManager.Instance.Write("(+)");
            StopDeviceWatcher();
            CloseWiFiDirectConnection();
        }
        #endregion

        #region Reset Internal Settings
        /// <summary>
        /// Reset internal settings.
        /// </summary>
        private void ResetInternalSettings()
        {
            LogManager.Instance.Write("(+)");
            // Resetting the count gives the next connect another MaxRetryConnectCount (10)
            // attempts in RetryConnect.
            retryCount = 0;
            localHostName = string.Empty;
            isWiFiDirectConnecting = false;
            currentDeviceInformation = null;
        }
        #endregion
    }
}
