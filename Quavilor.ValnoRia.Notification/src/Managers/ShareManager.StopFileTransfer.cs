/*
 * Tears down a transfer session. WaitAndStopFileTransfer queues StopFileTransfer on taskQueue,
 * behind any start already queued. StopFileTransfer takes over inProgressFileList, works out the
 * failed reason, closes the socket and resets state. About a second later it reports and cleans up
 * the taken entries. It sends a stop to the peer for connection-level failures, tells listeners
 * when the main app process runs, and finishes the Wi-Fi Direct connector, deinitializing it only
 * in some cases.
 */
using Quavilor.Collections.Generic;
using Quavilor.Foundation.Diagnostics;
using Quavilor.Microsoft;
using Quavilor.Microsoft.Office;
using Quavilor.ValnoRia.Analytics;
using Quavilor.ValnoRia.Notification.Connection;
using Quavilor.ValnoRia.Notification.Data;
using Quavilor.ValnoRia.Notification.DataContracts;
using Quavilor.ValnoRia.Notification.Sender;
using Quavilor.ValnoRia.Settings;
using Quavilor.Storage;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading.Tasks;
using Windows.System.Threading;

namespace Quavilor.ValnoRia.Notification.Managers
{
    public partial class ShareManager
    {
        public async Task WaitAndStopFileTransfer(bool needWiFiDirectDeinitialize, bool needUpdateDb = true, WiFiDirectDisconnectReason reason = WiFiDirectDisconnectReason.None)
        {
            LogManager.Instance.Write("In");
            await taskQueue.Enqueue(() => StopFileTransfer(needWiFiDirectDeinitialize, needUpdateDb, reason));
            LogManager.Instance.Write("Out");
        }

        public async Task StopFileTransfer(bool needWiFiDirectDeinitalize, bool needUpdateDb = true, WiFiDirectDisconnectReason reason = WiFiDirectDisconnectReason.None)
        {
            LogManager.Instance.Write("(+)");

            // The list is taken before ResetInternalValues clears it, so the delayed report still
            // has the entries.
            var tempInProgressFileList = GetTempInProgressFileList();

            FileShareFailedReason failedReason = GetFileShareFailedReason(reason, tempInProgressFileList);

            // Socket events are unhooked before closing, so no progress or completion arrives for
            // the session being reset.
            await FinishSocketController();

            ResetInternalValues();

            // An empty list means no files were readied, so nothing is reported.
            if (tempInProgressFileList.Count > 0)  // For the case when some internal error has occurred.
            {
                ReportAndResetFileTransfer(needUpdateDb, tempInProgressFileList);
            }

            await SendShareStopCommandByReason(reason);

            // Listeners are notified only while the main app process runs; the Wi-Fi Direct
            // teardown below also depends on it.
            bool isRunningValnoRia = Processes.IsRunningProcess("ValnoRia");
            if (isRunningValnoRia == true)
            {
                OnFileTransferFinished(failedReason);
            }

            await FinishFileTransferViaWiFiDirect(isRunningValnoRia, needWiFiDirectDeinitalize, reason);
        }

        /// <summary>
        /// Copies the entries into a new list, then clears and nulls the shared list, so later
        /// progress reports find no entries.
        /// </summary>
        private List<ShareContentsDataContract> GetTempInProgressFileList()
        {
            var tempInProgressFileList = new List<ShareContentsDataContract>();
            if (inProgressFileList == null)
            {
                return tempInProgressFileList;
            }

            tempInProgressFileList.AddRange(inProgressFileList);
            inProgressFileList.Clear();
            inProgressFileList = null;

            return tempInProgressFileList;
        }

        /// <summary>
        /// FailedTurnOnWiFiFromPhone is reported only when this side was sending.
        /// ReceivedShareStopFromMobile is always reported, and every other reason gives None.
        /// </summary>
        private static Data.FileShareFailedReason GetFileShareFailedReason(WiFiDirectDisconnectReason reason, List<ShareContentsDataContract> tempInProgressFileList)
        {
            if (reason == WiFiDirectDisconnectReason.FailedTurnOnWiFiFromPhone)
            {
                if (tempInProgressFileList.Count > 0)
                {
                    bool isSender = tempInProgressFileList.FirstOrDefault()?.IsSending ?? false;
                    if (isSender)
                    {
                        return Data.FileShareFailedReason.FailedTurnOnWiFiFromPhone;
                    }
                }
            }

            if (reason == WiFiDirectDisconnectReason.ReceivedShareStopFromMobile)
            {
                return Data.FileShareFailedReason.ReceivedShareStopFromMobile;
            }

            return Data.FileShareFailedReason.None;
        }

        public async Task FinishSocketController()
        {
            LogManager.Instance.Write("(+)");

            DeregisterSocketControllerEvents();
            await SocketController.Instance.QueueCloseConnection();
        }

        /// <summary>
        /// Runs once after one second on a thread pool timer. It resets stored progress from the
        /// waiting list only when needUpdateDb is set, always reports the results, then deletes
        /// zero-byte received files.
        /// </summary>
        private void ReportAndResetFileTransfer(bool needUpdateDb, List<ShareContentsDataContract> tempInProgressFileList)
        {
            ThreadPoolTimer.CreateTimer(async (t) =>
            {
                if (needUpdateDb == true)
                {
                    NotificationDataManager.Instance.InitializeShareProgressUsingWaitList(tempInProgressFileList);
                }
                await FileTransferResultReporter.Report(tempInProgressFileList);

                RemoveZeroByteFiles(tempInProgressFileList);

            }, TimeSpan.FromSeconds(1));
        }

        /// <summary>
        /// Only received entries are checked; sending entries keep their files.
        /// </summary>
        private void RemoveZeroByteFiles(List<ShareContentsDataContract> shareContents)
        {
            foreach (var sc in shareContents)
            {
                if (sc.IsSending == false)
                {
                    FileManager.RemoveZeroByteFile(sc.FileInfoData.FilePath);
                }
            }
        }

        /// <summary>
        /// Only these four connection-level reasons tell the peer to stop everything, using an
        /// empty share id.
        /// </summary>
        private async Task SendShareStopCommandByReason(WiFiDirectDisconnectReason reason)
        {
            if (reason == WiFiDirectDisconnectReason.InitializationFailed ||
                reason == WiFiDirectDisconnectReason.ConnectionFailed ||
                reason == WiFiDirectDisconnectReason.SocketConnectionFailed ||
                reason == WiFiDirectDisconnectReason.FailedTurnOnWiFiFromPhone)
            {
                await FlowSessionManager.Instance.SendFlowMessage(new SendShareStopCommand(string.Empty));
            }
        }

        /// <summary>
        /// Nothing happens unless the connection is Wi-Fi Direct. NotificationSessionStopped always
        /// deinitializes. A running main app or an active clipboard only unhooks events and keeps
        /// the connection. Otherwise needWiFiDirectDeinitalize decides.
        /// </summary>
        private async Task FinishFileTransferViaWiFiDirect(bool isRunningValnoRia, bool needWiFiDirectDeinitalize, WiFiDirectDisconnectReason reason)
        {
            if (ValnoRiaSettings.ValnoRiaConnectionType != ValnoRiaConnectionType.WiFiDirect)
            {
                return;
            }

            if (reason == WiFiDirectDisconnectReason.NotificationSessionStopped)
            {
                await FinishWiFiDirectConnector(true, reason);
                return;
            }
            
            if (isRunningValnoRia || ClipboardManager.Instance.IsClipboardOn)
            {
                await FinishWiFiDirectConnector();
            }
            else
            {
                if (needWiFiDirectDeinitalize == true)
                {
                    await FinishWiFiDirectConnector(true, reason);
                }
                else
                {
                    await FinishWiFiDirectConnector(); // Keep clipboard transfer channel
                }
            }
        }

        public async Task FinishWiFiDirectConnector(bool needDeinitialize = false, WiFiDirectDisconnectReason reason = WiFiDirectDisconnectReason.None)
        {
            LogManager.Instance.Write(string.Format("needDeinitialize : {0}", needDeinitialize));
            DeregisterWiFiDirectConnectorEvents();

            if (needDeinitialize)
            {
                LogManager.Instance.Write(string.Format("reason : {0}", reason));
                await WiFiDirectConnector.Instance.Deinitialize(reason);
            }
        }

        /// <summary>
        /// Clears recorded share starts and queued batches, then the flag, the status (None), the
        /// current batch and the in-progress list.
        /// </summary>
        public void ResetInternalValues()
        {
            LogManager.Instance.Write("(+)");

            // Resets All values into the default values.
            ClearReceivedShareStartId();
            SafeClearShareQueue();
            isFileSharing = false;
            ShareStatus = ShareStatus.None;
            currentFileTransferList = null;
            inProgressFileList = null;
        }

        public void SafeClearShareQueue()
        {
            LogManager.Instance.Write("(+)");

            lock (shareQueueLock)
            {
                shareQueue.Clear();
            }

            LogManager.Instance.Write(string.Format("Clear - ShareQueue Count : {0}", shareQueue.Count));
        }

        /// <summary>
        /// Task.Run keeps listeners from blocking the stop path.
        /// </summary>
        public void OnFileTransferFinished(FileShareFailedReason reason = FileShareFailedReason.None)
        {
            Task.Run(() =>
            {
                FileTransferFinished?.Invoke(this, reason);
            });
        }
    }
}
