/*
 * Prepares a file transfer and wires up the connection events. ReadyToStartFileTransfer checks
 * ShareStatus, builds share entries, adds them to inProgressFileList, sends the share start when
 * this side is sending, enqueues the batch on shareQueue and asks WaitAndStartFileTransfer to
 * connect. The Wi-Fi Direct Connected event opens a socket listener. The socket Connected event
 * dequeues one batch and sends or receives it. Progress, connection failure and completion events
 * go to their handlers. Each Register method deregisters first, so each handler is attached once.
 */
using Quavilor.Foundation.Diagnostics;
using Quavilor.Security;
using Quavilor.ValnoRia.Analytics;
using Quavilor.ValnoRia.Notification.Configuration;
using Quavilor.ValnoRia.Notification.Connection;
using Quavilor.ValnoRia.Notification.Data;
using Quavilor.ValnoRia.Notification.DataContracts;
using Quavilor.ValnoRia.Notification.Messages;
using Quavilor.ValnoRia.Notification.Sender;
using Quavilor.ValnoRia.Settings;
using Quavilor.ValnoRia.Version;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Windows.Foundation;

namespace Quavilor.ValnoRia.Notification.Managers
{
    public partial class ShareManager
    {
        /// <summary>
        /// The receiving path: title and body are empty, the drop point (-1, -1) means no drop
        /// position, and isSending is false.
        /// </summary>
        public async Task ReadyToStartFileTransferForReceive(FileTransferInfo fileInfo, string tag)
        {
            await ReadyToStartFileTransfer(string.Empty, string.Empty, fileInfo.FileGuids, fileInfo.FolderGuids, fileInfo.PackageId, false, fileInfo.FileNames,
                fileInfo.FileSizes, fileInfo.RelativeFilePaths, fileInfo.DropFolderPaths, new Point(-1, -1), fileInfo.UniqueIds, fileInfo.IvStrings, tag);
        }

        /// <summary>
        /// The file lists are parallel and indexed per file, so the i-th entry of each list
        /// describes the same file.
        /// </summary>
        public async Task ReadyToStartFileTransfer(string title, string body, List<Guid> fileShareIds, List<Guid> folderShareIds, Guid packageId, bool isSending, List<string> filePaths, 
            List<ulong> fileSizes, List<string> relativeFilePaths, List<string> dropFolderPaths, Point dropPoint, List<Guid> uniqueIds, List<string> ivStrings, string tag)
        {
            LogManager.Instance.Write(string.Format("shareStatus : {0}", ShareStatus));

            // Failed at this point means a stop arrived before the batch was readied, through
            // CheckShareStartAndImmediatelyStop. The session is reset to None and a stop is
            // queued.
            if (ShareStatus == ShareStatus.Failed)
            {
                await OnFailedBeforeStart();
                return;
            }

            // Only None moves to Started. A session already running keeps its state, and the new
            // batch queues behind the current one.
            if(ShareStatus == ShareStatus.None)
            {
                ShareStatus = ShareStatus.Started;
            }

            // On the receiving side the readied batch's first id stops being a pending share
            // start, so a later stop for it takes the normal cancel path.
            RemoveReceivingShareStartFirstShareId(fileShareIds, isSending);

            TryInitializeWiFiDirect();

            // FILE or DROP decides the target folder and the drop handling for every entry of the
            // batch.
            string type = GetTypeForStartFileSharing(isSending, dropFolderPaths, ref dropPoint);

            // Needs to be checked before GetShareContentsDataContractList..
            await FlowFolders.GetFlowFolder();

            var shareContentsList = await GetShareContentsDataContractList(type, title, body, dropPoint, fileShareIds, uniqueIds, packageId,
               isSending, filePaths, fileSizes, relativeFilePaths, folderShareIds, dropFolderPaths, ivStrings, tag);
            // null means building the entries threw, so the session goes back to None. An empty
            // list means there were no file paths, and the state is left as it is.
            if (shareContentsList == null)
            {
                ShareStatus = ShareStatus.None;

                return;
            }

            if (shareContentsList.Count == 0)
            {
                return;
            }

            // 동일한 shareId에 대한 progress가 올 때, 기존에 있던 동일한 shareId의 progress를 제거해야 한다.
            SetOrUpdateInProgressFileList(shareContentsList);

            // The share start goes to the peer before the batch is queued for the socket, so the
            // peer knows the ids before data flows.
            if (isSending)
            {
                await SendFileShareContent(shareContentsList);
            }

            // isFileSharing tells IsOnlyForUiUpdateAboutReceivingFiles that a transfer is already
            // under way.
            isFileSharing = true;

            // The same lock guards the dequeues in ProcessSocketConnected and
            // ProcessSocketControllerCompleted.
            lock (shareQueueLock)
            {
                shareQueue.Enqueue(shareContentsList, false);
            }

            LogManager.Instance.Write(string.Format("Enqueue - ShareQueue Count : {0}", shareQueue.Count));
            // This starts only when no batch is current and the state is not Connecting or Ready.
            // Otherwise the batch waits in shareQueue until the running one completes.
            await WaitAndStartFileTransfer();
        }

        /// <summary>
        /// The reason ReceivedShareStopFromMobile becomes the failed reason reported to
        /// FileTransferFinished listeners.
        /// </summary>
        private async Task OnFailedBeforeStart()
        {
            LogManager.Instance.Write("Failed before StartFileSharing");
            ShareStatus = ShareStatus.None;
            await WaitAndStopFileTransfer(true, true, WiFiDirectDisconnectReason.ReceivedShareStopFromMobile);
        }

        /// <summary>
        /// Only the first id of a receiving batch is removed, matching SaveFirstShareId, which
        /// records only the first id of a share start.
        /// </summary>
        private void RemoveReceivingShareStartFirstShareId(List<Guid> fileShareIds,  bool isSending)
        {
            // Receiver received share star and remove it if then share stop command comes
            if (isSending == false && fileShareIds != null)
            {
                if (fileShareIds.Any())
                {
                    RemoveReceivedShareStartId(fileShareIds.FirstOrDefault().ToString());
                }
            }
        }

        /// <summary>
        /// Initialize(false) runs only when the connector is neither connecting nor connected, and
        /// only for the Wi-Fi Direct connection type.
        /// </summary>
        private async Task TryInitializeWiFiDirect()
        {
            if (ValnoRiaSettings.ValnoRiaConnectionType != ValnoRiaConnectionType.WiFiDirect) {
                return;
            }

            if (!WiFiDirectConnector.Instance.IsConnectingOrConnected()) {
                await WiFiDirectConnector.Instance.Initialize(false);
            }
        }

        /// <summary>
        /// Sending: a drop point of (-1, -1) gives FILE, and any other point gives DROP. Receiving:
        /// DROP when the first drop folder path is non-empty, otherwise FILE. Example: receiving
        /// with dropFolderPaths ["", "x"] gives FILE, because only the first path is looked at.
        /// </summary>
        private string GetTypeForStartFileSharing(bool isSending, List<string> dropFolderPaths, ref Point dropPoint)
        {
            if (isSending)
            {
                return (dropPoint.X == -1 && dropPoint.Y == -1) ? FileContentType : DropFileContentType;
            }

            if (dropFolderPaths?.Count > 0)
            {
                string dropFolderPath = (dropFolderPaths != null ? dropFolderPaths.FirstOrDefault() : null);
                if (!string.IsNullOrEmpty(dropFolderPath))
                {
                    return DropFileContentType;
                }
            }

            return FileContentType;
        }

        /// <summary>
        /// Creates the list on first use. Old entries are removed only when the first new entry's
        /// id is already listed; then every new id's old entries go before the new ones are
        /// appended. An exception during removal is logged, and the append still happens.
        /// </summary>
        private void SetOrUpdateInProgressFileList(List<ShareContentsDataContract> shareContentsList)
        {
            if (inProgressFileList == null)
            {
                inProgressFileList = new List<ShareContentsDataContract>();
            }

            try
            {
                if (inProgressFileList.FirstOrDefault((ipf) => ipf.ShareId == shareContentsList.FirstOrDefault().ShareId) != null)
                {
                    foreach (var sc in shareContentsList)
                    {
                        inProgressFileList.RemoveAll((ipf) => ipf.ShareId == sc.ShareId);
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.Write(ex.StackTrace);
                LogManager.Instance.Write(ex.Message);
            }

            inProgressFileList.AddRange(shareContentsList);
        }

        /// <summary>
        /// Deregistering first keeps a repeated registration from attaching the handlers twice.
        /// </summary>
        private void RegisterWiFiDirectConnectorEvents()
        {
            DeregisterWiFiDirectConnectorEvents();

            WiFiDirectConnector.Instance.Connected += WiFiDirectConnector_Connected;
            WiFiDirectConnector.Instance.Disconnected += WiFiDirectConnector_Disconnected;
            WiFiDirectConnector.Instance.StatusChanged += WiFiDirectConnector_StatusChanged;
        }

        private void DeregisterWiFiDirectConnectorEvents()
        {
            WiFiDirectConnector.Instance.Connected -= WiFiDirectConnector_Connected;
            WiFiDirectConnector.Instance.Disconnected -= WiFiDirectConnector_Disconnected;
            WiFiDirectConnector.Instance.StatusChanged -= WiFiDirectConnector_StatusChanged;
        }

        /// <summary>
        /// Wi-Fi Direct is up, so the session is Ready and a socket listener opens on the host name
        /// given by the event. SocketController_Connected continues from there.
        /// </summary>
        private async void WiFiDirectConnector_Connected(object sender, WiFiDirectConnectedEventArgs e)
        {
            LogManager.Instance.Write("(+)");

            ShareStatus = ShareStatus.Ready;

            RegisterSocketControllerEvents();

            await SocketController.Instance.QueueOpenSocketListener(e.LocalHostName);
        }

        /// <summary>
        /// A disconnect stops without deinitializing Wi-Fi Direct, and passes the disconnect reason
        /// to the stop.
        /// </summary>
        private async void WiFiDirectConnector_Disconnected(object sender, WiFiDirectDisconnectedEventArgs e)
        {
            LogManager.Instance.Write(string.Format("reason : {0}", e.Reason));

            await WaitAndStopFileTransfer(false, true, e.Reason);
        }

        /// <summary>
        /// Only ConnectionClosed is acted on. It signals the socket controller's event handle.
        /// </summary>
        private void WiFiDirectConnector_StatusChanged(object sender, WiFiDirectStatusChangedEventArgs e)
        {
            LogManager.Instance.Write(string.Format("WiFiDirectStatus : {0}", e.Status));

            if (e.Status == WiFiDirectStatus.ConnectionClosed)
            {
                SocketController.Instance.SetEventHandle();
            }
        }

        /// <summary>
        /// Attaches the four socket handlers. Connected removes itself after one call, so every new
        /// connection needs this registration again.
        /// </summary>
        private void RegisterSocketControllerEvents()
        {
            DeregisterSocketControllerEvents();

            SocketController.Instance.Connected += SocketController_Connected;
            SocketController.Instance.ProgressChanged += SocketController_ProgressChanged;
            SocketController.Instance.ConnectionFailed += SocketController_ConnectionFailed;
            SocketController.Instance.Completed += SocketController_Completed;
        }

        private void DeregisterSocketControllerEvents()
        {
            SocketController.Instance.Connected -= SocketController_Connected;
            SocketController.Instance.ProgressChanged -= SocketController_ProgressChanged;
            SocketController.Instance.ConnectionFailed -= SocketController_ConnectionFailed;
            SocketController.Instance.Completed -= SocketController_Completed;
        }

        /// <summary>
        /// Unhooking first means one connect dequeues exactly one batch, even if the event is
        /// raised again.
        /// </summary>
        private async void SocketController_Connected(object sender, System.EventArgs e)
        {
            LogManager.Instance.Write(string.Format("ShareQueue Count : {0}", shareQueue.Count));
            SocketController.Instance.Connected -= SocketController_Connected;

            await ProcessSocketConnected();
        }

        /// <summary>
        /// Sets Sharing even when the queue is empty. Otherwise it dequeues one batch, and the
        /// first entry's IsSending decides between receiving and sending the whole batch. The batch
        /// stays in currentFileTransferList until completion clears it.
        /// </summary>
        private async Task ProcessSocketConnected()
        {
            LogManager.Instance.Write(string.Format("ShareQueue Count : {0}", shareQueue.Count));
            ShareStatus = ShareStatus.Sharing;

            if (shareQueue.Count <= 0)
            {
                LogManager.Instance.Write("Socket Connected but ShareQueue Count is Zero");
                return;
            }

            lock (shareQueueLock)
            {
                currentFileTransferList = shareQueue.Dequeue();
            }

            LogManager.Instance.Write(string.Format("Dequeue - ShareQueue Count : {0}", shareQueue.Count));

            if (currentFileTransferList.FirstOrDefault().IsSending == false)
            {
                SocketController.Instance.ReceiveFile(currentFileTransferList);
            }
            else
            {
                SocketController.Instance.SendFile(currentFileTransferList);
            }
        }

        /// <summary>
        /// async void event handler. Ordering comes from progressQueue inside the awaited call.
        /// </summary>
        private async void SocketController_ProgressChanged(object sender, SocketProgressChangedEventArgs e)
        {
            await WaitAndProcessSocketProgressChanged(sender, e);
        }

        /// <summary>
        /// A failed socket connection stops with deinitialization, and SocketConnectionFailed also
        /// makes the stop send a share stop to the peer.
        /// </summary>
        private async void SocketController_ConnectionFailed(object sender, System.EventArgs e)
        {
            LogManager.Instance.Write("(+)");
            await WaitAndStopFileTransfer(true, true, WiFiDirectDisconnectReason.SocketConnectionFailed);
        }

        private async void SocketController_Completed(object sender, SocketCompletedEventArgs args)
        {
            await ProcessSocketControllerCompleted(args);
        }
    }
}
