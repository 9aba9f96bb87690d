/*
 * Runs the socket that carries clipboard files. ReadyForSocketConnection hooks the socket events
 * and queues a listener. Its Connected event completes a start through OnStart and, when the Wi-Fi
 * Direct handler left _internalClipboardStatus at Ready, releases the clipboard queue.
 * ReadyFileTransfer marks the link Sharing, which holds the queue, and runs a send or receive. The
 * Completed event then hands received files on, releases the queue after a send, or clears the
 * current item after a failed transfer.
 */
using System;
using System.Threading.Tasks;
using Quavilor.Foundation.Diagnostics;
using Quavilor.ValnoRia.Notification.Connection;
using Quavilor.ValnoRia.Notification.Data;

namespace Quavilor.ValnoRia.Notification.Managers
{
    public partial class ClipboardManager
    {
        /// <summary>
        /// Handlers are hooked before the listener is queued, so they are in place when it starts.
        /// </summary>
        private async Task ReadyForSocketConnection(string hostName)
        {
            RegisterClipboardSocketEvent();

            await ClipboardSocketController.Instance.QueueOpenSocketListener(hostName);
        }

        private void RegisterClipboardSocketEvent()
        {
            // Removing first keeps each handler attached once when listeners are opened again.
            DeregisterClipboardSocketEvent();

            ClipboardSocketController.Instance.Connected += ClipboardSocketController_Connected;
            ClipboardSocketController.Instance.ConnectionFailed += ClipboardSocketController_ConnectionFailed;
            ClipboardSocketController.Instance.Completed += ClipboardSocketController_Completed;
        }

        private void DeregisterClipboardSocketEvent()
        {
            ClipboardSocketController.Instance.Connected -= ClipboardSocketController_Connected;
            ClipboardSocketController.Instance.ConnectionFailed -= ClipboardSocketController_ConnectionFailed;
            ClipboardSocketController.Instance.Completed -= ClipboardSocketController_Completed;
        }

        private async Task FinishClipboardSocketController()
        {
            // Handlers come off first, so events raised while the connection closes do not reach
            // this class.
            DeregisterClipboardSocketEvent();

            await ClipboardSocketController.Instance.QueueCloseConnection();
        }

        private async void ClipboardSocketController_Connected(object sender, EventArgs e)
        {
            LogManager.Instance.Write("(+)");

            // Connected is unhooked at once, so one listener run triggers OnStart a single time;
            // ConnectionFailed and Completed stay hooked.
            ClipboardSocketController.Instance.Connected -= ClipboardSocketController_Connected;
            OnStart();

            // The queue held since the Wi-Fi Direct link came up is let go now that the socket is up.
            if (_internalClipboardStatus == ClipboardStatus.Ready)
                await ContinueClipboard();
        }

        private async void ClipboardSocketController_ConnectionFailed(object sender, EventArgs e)
        {
            LogManager.Instance.Write("(+)");

            // Passing false means the Wi-Fi Direct link is only unhooked, not deinitialized.
            await WaitAndStopClipboard(false, ClipboardStatus.Failed);
        }

        private async void ClipboardSocketController_Completed(object sender, SocketCompletedEventArgs args)
        {
            LogManager.Instance.Write("(+)");

            FileShareStatus status = args.LastFileShareStatus;

            // A received transfer goes to ClipboardChangedEventRequested subscribers as a
            // Deregister request, with its item rebuilt from args.
            if (status == FileShareStatus.Received)
            {
                DeregisterClipboardChangedEvent(ClipboardData.Create(args));
            }
            else if (status == FileShareStatus.Sent)
            {
                // The send report held back by SendHtmlClipboard and SendImageClipboard is made
                // here. ContinueClipboard then releases the queue without being awaited, which
                // pairs with SendClipboard returning false for file sends.
                await ReportClipboardSent();
                ContinueClipboard();
            }
            else if (status.IsFailedInTransferring())
            {
                // A failed transfer only clears the current item and status, so the next
                // ProcessClipboardData call can run.
                ResetCurrentClipboard();
            }
        }

        private async Task ReadyFileTransfer(ClipboardData clipboardData)
        {
            LogManager.Instance.Write("In");

            // Without a connected socket nothing is transferred and _internalClipboardStatus keeps
            // its value.
            if (!ClipboardSocketController.Instance.IsConnected())
            {
                LogManager.Instance.Write("Socket disconnected");
                return;
            }

            // Sharing is set before the transfer so IsConnectingOrSharing holds every queue run
            // until Completed resets it through ContinueClipboard or ResetCurrentClipboard.
            _internalClipboardStatus = ClipboardStatus.Sharing;
            await TransferFile(clipboardData);

            LogManager.Instance.Write("Out");
        }

        private async Task TransferFile(ClipboardData clipboardData)
        {
            LogManager.Instance.Write("(+)");

            if (clipboardData.IsForSending)
            {
                await SendFile(clipboardData);
            }
            else
            {
                await ReceiveFile(clipboardData);
            }
        }

        private async Task SendFile(ClipboardData clipboardData)
        {
            LogManager.Instance.Write("In");
            
            await ClipboardSocketController.Instance.SendFile(clipboardData);
            
            LogManager.Instance.Write("Out");
        }

        private async Task ReceiveFile(ClipboardData clipboardData)
        {
            LogManager.Instance.Write("In");
           
            await ClipboardSocketController.Instance.ReceiveFile(clipboardData);
            
            LogManager.Instance.Write("Out");
        }
    }
}
