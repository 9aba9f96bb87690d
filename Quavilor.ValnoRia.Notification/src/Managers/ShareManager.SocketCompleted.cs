/*
 * Decides what happens after the socket controller finishes a batch. A failure or a lost Wi-Fi
 * Direct link stops the transfer. Otherwise entries of the finished batch that are still
 * Connecting are queued again, and head batches whose waiting notifications have all left
 * Connecting are dropped. The next batch starts if a local batch or a remote remaining count
 * exists; if not, the transfer stops without a database update. currentFileTransferList is cleared
 * on every path, which lets WaitAndStartFileTransfer start again.
 */
using Quavilor.Foundation.Diagnostics;
using Quavilor.ValnoRia.Notification.Connection;
using Quavilor.ValnoRia.Notification.Data;
using Quavilor.ValnoRia.Notification.DataContracts;
using Quavilor.ValnoRia.Settings;
using Quavilor.ValnoRia.Version;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Quavilor.ValnoRia.Notification.Managers
{
    public partial class ShareManager
    {
        public async Task ProcessSocketControllerCompleted(SocketCompletedEventArgs args)
        {
            LogManager.Instance.Write("(+)");
            try
            {
                // Any failed reason stops with Wi-Fi Direct deinitialization and a database
                // update.
                if (args.FailedReason != FileShareFailedReason.None)
                {
                    LogManager.Instance.Write(string.Format("Failed. Reason : {0}", args.FailedReason));

                    currentFileTransferList = null;
                    await WaitAndStopFileTransfer(true, true);
                    return;
                }

                if (ValnoRiaSettings.ValnoRiaConnectionType == ValnoRiaConnectionType.WiFiDirect) {
                    // A lost Wi-Fi Direct link stops without deinitializing the connector.
                    if (!WiFiDirectConnector.Instance.IsConnected()) {
                        currentFileTransferList = null;
                        await WaitAndStopFileTransfer(false, true);
                        return;
                    }
                }

                LogManager.Instance.Write("Wi-Fi Direct, Wi-Fi or USB connected");

                List<ShareContentsDataContract> completedShareContents = args.ShareContents;
                if (completedShareContents != null) {
                    CheckCompletedShareContentsStatus(completedShareContents);
                }

                // Nothing is left on either side, so the transfer stops and skips the database
                // update for the finished files.
                if (shareQueue.Count <= 0 && args.RemoteRemainCount <= 0)
                {
                    currentFileTransferList = null;
                    await WaitAndStopFileTransfer(true, false);
                    return;
                }

                // Drops head batches that are no longer pending. Example: a batch whose waiting
                // notifications are Sent and SendingFailed is dropped; one still Connecting is
                // kept, and the loop ends. A batch with no waiting notifications also ends the
                // loop.
                while (shareQueue.Count > 0) {
                    var shareContentsData = shareQueue.Peek();

                    var waitingNotiData = NotificationDataManager.Instance.GetNotificationsFromWaitingList(shareContentsData[0].GroupId);
                    if (waitingNotiData != null && waitingNotiData?.Count() > 0) {
                        var nonConnectingContents = waitingNotiData?.Where(x => x.FileTransferStatus != FileShareStatus.Connecting); // not remained 
                        if (nonConnectingContents != null && nonConnectingContents?.Count() > 0) {
                            LogManager.Instance.Write(string.Format("nonConnectingContents[0].FileStatus : {0}", nonConnectingContents?.FirstOrDefault().FileTransferStatus));
                        }
                        if (nonConnectingContents?.Count() == waitingNotiData?.Count()) {
                            LogManager.Instance.Write(string.Format("Dequeue (Already canceled or finished) - ShareQueue Count : {0}", shareQueue.Count));
                            lock (shareQueueLock) {
                                shareQueue.Dequeue();
                            }
                            continue;
                        }
                    }

                    break;
                }

                currentFileTransferList = null;
                LogManager.Instance.Write(string.Format("sharequeuecount : {0}, remote remain count : {1}", shareQueue.Count, args.RemoteRemainCount));

                // The peer's remaining count alone is enough to start again, so this side connects
                // even with an empty local queue.
                if (shareQueue.Count > 0 || args.RemoteRemainCount > 0)
                {
                    await WaitAndStartFileTransfer();
                }
                else
                {
                    await WaitAndStopFileTransfer(true, false);
                }
            }
            catch (Exception ex)
            {
                // Any exception stops the transfer without deinitializing Wi-Fi Direct.
                LogManager.Instance.Write("Exception : " + ex.Message);

                currentFileTransferList = null;
                await WaitAndStopFileTransfer(false, true);
            }
        }

        /// <summary>
        /// Puts back into shareQueue, as a new batch, the entries of a finished batch that never
        /// left Connecting. For peers at version 13.0 or higher, a package already stored as failed
        /// is not queued again.
        /// </summary>
        private void CheckCompletedShareContentsStatus(List<ShareContentsDataContract> completedShareContents)
        {
            if(completedShareContents == null)
            {
                return;
            }

            var firstCompletedData = completedShareContents.FirstOrDefault();
            if(firstCompletedData == null)
            {
                return;
            }

            // If the package was already canceled at sender side.
            if (Quavilor.ValnoRia.Version.VersionChecker.Instance.IsTargetDeviceNotificationVersionEqualOrHigherThanThisVersion(13.0))
            {
                if (NotificationDataManager.Instance.IsMultiTransferFailed(firstCompletedData.PackageId, firstCompletedData.IsSending))
                {
                    return;
                }
            }

            var remainedShareContents = completedShareContents.Where(x => x.FileStatus == FileShareStatus.Connecting);
            if (remainedShareContents != null && remainedShareContents?.Count() > 0)
            {
                LogManager.Instance.Write(string.Format("Exist remainded shared contents. count : {0}", remainedShareContents.Count()));
                lock (shareQueueLock)
                {
                    shareQueue.Enqueue(remainedShareContents.ToList(), true);
                }
                LogManager.Instance.Write(string.Format("Enqueue - ShareQueue Count : {0}", shareQueue.Count));
            }
        }
    }
}
