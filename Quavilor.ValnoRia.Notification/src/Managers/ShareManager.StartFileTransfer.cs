/*
 * Starts the next queued batch. WaitAndStartFileTransfer queues StartFileTransfer on taskQueue
 * only when no batch is current and the state is neither Connecting nor Ready. StartFileTransfer
 * sets Connecting and registers Wi-Fi Direct events when needed. It then either processes an
 * already connected socket at once or opens a listener and waits for SocketController_Connected.
 */
using Quavilor.Foundation.Diagnostics;
using Quavilor.Network;
using Quavilor.ValnoRia.Analytics;
using Quavilor.ValnoRia.Notification.Connection;
using Quavilor.ValnoRia.Notification.Data;
using Quavilor.ValnoRia.Notification.DataContracts;
using Quavilor.ValnoRia.Settings;
using System;
using System.Threading.Tasks;
using Windows.Foundation;

namespace Quavilor.ValnoRia.Notification.Managers
{
    public partial class ShareManager
    {
        public async Task WaitAndStartFileTransfer()
        {
            LogManager.Instance.Write("In");

            // Example: while Ready, with the listener open and no connection yet, a second call
            // queues nothing; the waiting batch is later taken by ProcessSocketConnected or by the
            // completion handler.
            if (currentFileTransferList == null && ShareStatus != ShareStatus.Connecting && ShareStatus != ShareStatus.Ready)
            {
                await taskQueue.Enqueue(StartFileTransfer);
            }

            LogManager.Instance.Write("Out");
        }

        public async Task StartFileTransfer()
        {
            LogManager.Instance.Write("(+)");

            ShareStatus = ShareStatus.Connecting;
            
            var connectionType = ValnoRiaSettings.ValnoRiaConnectionType;
            TryRegisterWiFiDirectEvent(connectionType);
            
            // Wi-Fi Direct not yet connected leaves the state at Connecting, and
            // WiFiDirectConnector_Connected opens the listener later.
            if (!IsDeviceConnectedForFileTransfer(connectionType))
            {
                return;
            }

            if (SocketController.Instance.IsConnected())
            {
                await ProcessSocketConnected();
            }
            else
            {
                ShareStatus = ShareStatus.Ready;
                RegisterSocketControllerEvents();
                await SocketController.Instance.QueueOpenSocketListener(GetLocalHostNameForSocketConnection(connectionType));
            }
        }

        private void TryRegisterWiFiDirectEvent(ValnoRiaConnectionType connectionType)
        {
            if (connectionType == ValnoRiaConnectionType.WiFiDirect)
            {
                RegisterWiFiDirectConnectorEvents();
            }
        }

        private bool IsDeviceConnectedForFileTransfer(ValnoRiaConnectionType connectionType)
        {
            if (connectionType == ValnoRiaConnectionType.WiFiDirect)
            {
                return WiFiDirectConnector.Instance.IsConnected();
            }
            return true;
        }
        
        /// <summary>
        /// Wi-Fi Direct uses the connector's host name. Other connections use the authenticated
        /// device's local address, or an empty string when there is none.
        /// </summary>
        private string GetLocalHostNameForSocketConnection(ValnoRiaConnectionType connectionType)
        {
            if (connectionType == ValnoRiaConnectionType.WiFiDirect)
            {
                return WiFiDirectConnector.Instance.LocalHostName;
            }
            
            if (Quavilor.ValnoRia.Settings.Authentication.AuthenticationLocalSettings.AuthenticatedDevice != null)
            {
                return Quavilor.ValnoRia.Settings.Authentication.AuthenticationLocalSettings.AuthenticatedDevice.LocalAddress;
            }
            return string.Empty;
        }
    }
}
