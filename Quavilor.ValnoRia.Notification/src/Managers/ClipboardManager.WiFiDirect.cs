/*
 * Follows the Wi-Fi Direct link that clipboard sync can run over. StartClipboard hooks these
 * handlers when Wi-Fi Direct is the connection type. Connected holds the clipboard queue by
 * setting _internalClipboardStatus to Ready, then opens the socket listener on the link's host
 * name. Disconnected winds the link down and stops sync with a failure status.
 * DeinitializeWiFiDirect decides whether the link itself is shut down or only unhooked.
 */
using System;
using System.Threading.Tasks;
using Quavilor.Foundation.Diagnostics;
using Quavilor.ValnoRia.Notification.Connection;
using Quavilor.ValnoRia.Notification.Data;
using Quavilor.ValnoRia.Settings;

namespace Quavilor.ValnoRia.Notification.Managers
{
    public partial class ClipboardManager
    {
        /// <summary>
        /// Removing first leaves one subscription per event when starts repeat.
        /// </summary>
        private void RegisterWiFiDirectEvent()
        {
            DeregisterWiFiDirectEvent();

            WiFiDirectConnector.Instance.Connected += WiFiDirectConnector_Connected;
            WiFiDirectConnector.Instance.Disconnected += WiFiDirectConnector_Disconnected;
            WiFiDirectConnector.Instance.StatusChanged += WiFiDirectConnector_StatusChanged;
        }

        private void DeregisterWiFiDirectEvent()
        {
            WiFiDirectConnector.Instance.Connected -= WiFiDirectConnector_Connected;
            WiFiDirectConnector.Instance.Disconnected -= WiFiDirectConnector_Disconnected;
            WiFiDirectConnector.Instance.StatusChanged -= WiFiDirectConnector_StatusChanged;
        }

        private async void WiFiDirectConnector_Connected(object sender, WiFiDirectConnectedEventArgs e)
        {
            LogManager.Instance.Write("(+)");

            OnStatusChanged(ClipboardStatus.Ready);

            // Ready makes IsConnectingOrSharing true, so queued items wait until the socket
            // Connected handler sees Ready and calls ContinueClipboard.
            _internalClipboardStatus = ClipboardStatus.Ready;

            await ReadyForSocketConnection(e.LocalHostName);
        }

        private async void WiFiDirectConnector_Disconnected(object sender, WiFiDirectDisconnectedEventArgs e)
        {
            LogManager.Instance.Write($"reason : {e.Reason}");

            await DeinitializeWiFiDirect(true, e.Reason);

            // FailedTurnOnWiFiFromPhone is passed on as its own status; every other reason stops
            // with Failed.
            if (e.Reason == WiFiDirectDisconnectReason.FailedTurnOnWiFiFromPhone)
                await WaitAndStopClipboard(true, ClipboardStatus.FailedTurnOnWiFiFromPhone, e.Reason);
            else
                await WaitAndStopClipboard(true, ClipboardStatus.Failed, e.Reason);
        }

        private void WiFiDirectConnector_StatusChanged(object sender, WiFiDirectStatusChangedEventArgs e)
        {
            LogManager.Instance.Write($"WiFiDirectStatus : {e.Status}");
        }

        /// <summary>
        /// Checked in order. If the connection type is not Wi-Fi Direct, nothing happens. If sync
        /// is neither on nor starting, events are only unhooked. For NotificationSessionStopped,
        /// the link is shut down with that reason. Otherwise the link is shut down only if the
        /// caller asked.
        /// </summary>
        private async Task DeinitializeWiFiDirect(bool needWiFiDirectDeinitialize, WiFiDirectDisconnectReason reason)
        {
            if (ValnoRiaSettings.ValnoRiaConnectionType != ValnoRiaConnectionType.WiFiDirect)
                return;

            if (!IsClipboardTurningOnOrTurnedOn())
            {
                await FinishWiFiDirectConnector(false, WiFiDirectDisconnectReason.None);
                return;
            }

            if (reason == WiFiDirectDisconnectReason.NotificationSessionStopped)
            {
                await FinishWiFiDirectConnector(true, reason);
                return;
            }

            // When the ValnoRia process is running or a file share is in progress, the link stays
            // up because it is still in use.
            if (Processes.IsRunningProcess("ValnoRia") || ShareManager.Instance.IsFileSharing)
            {
                await FinishWiFiDirectConnector(false, WiFiDirectDisconnectReason.ClipboardFinished);
                return;
            }

            await FinishWiFiDirectConnector(needWiFiDirectDeinitialize, reason);
        }

        private async Task FinishWiFiDirectConnector(bool needDeinitialize = false, WiFiDirectDisconnectReason reason = WiFiDirectDisconnectReason.ClipboardFinished)
        {
            LogManager.Instance.Write($"needDeinitialize : {needDeinitialize}");

            // Events are always unhooked; Deinitialize runs only when needDeinitialize is true.
            DeregisterWiFiDirectEvent();
            if (needDeinitialize)
            {
                LogManager.Instance.Write($"reason : {reason}");
                await WiFiDirectConnector.Instance.Deinitialize(reason);
            }
        }
    }
}
