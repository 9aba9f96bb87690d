/*
 * Helpers shared by the send and receive loops for checking whether a file or package has already
 * failed elsewhere and for reporting status through OnProgressChanged. The Update variants differ
 * in what they reset before the report, and OnSendStartCommand and OnSendCompletedCommand are
 * progress reports flagged so that OnProgressChanged forwards them to ShareManager.
 */
using Quavilor.ValnoRia.Notification.Data;
using Quavilor.ValnoRia.Notification.DataContracts;
using Quavilor.ValnoRia.Notification.Managers;
using System;
using System.Linq;
using Windows.Storage.Streams;

namespace Quavilor.ValnoRia.Notification.Connection
{
    public partial class SocketController
    {
        /// <summary>
        /// A file missing from ShareManager's in-progress list is treated like a failed one, so the
        /// transfer skips it.
        /// </summary>
        private bool IsFileAlreadyFailed(string fileShareId)
        {
            ShareContentsDataContract inProgressFile = ShareManager.Instance.InProgressFileList.FirstOrDefault(ipf => ipf.ShareId == fileShareId);

            if (inProgressFile == null)
            {
                Foundation.Diagnostics.LogManager.Instance.Write($"Can find {fileShareId} in InProgressFileList");
                return true;
            }
            else if (inProgressFile.FileStatus.IsFailedInTransferring())
            {
                Foundation.Diagnostics.LogManager.Instance.Write($"This Item({fileShareId}) is already canceled or removed(resend)");
                return true;
            }

            return false;
        }

        /// <summary>
        /// Guid.Empty means the file is not part of a package, so there is no package failure to
        /// check; otherwise the package's notification in the waiting list is checked for the
        /// failed status of the given direction.
        /// </summary>
        private bool IsMultiTransferFailed(Guid packageId, bool isSending)
        {
            if (packageId == Guid.Empty)
            {
                return false;
            }

            var notificaitonData = NotificationDataManager.Instance.GetNotificationDataFromWaitingList(packageId.ToString());

            if (notificaitonData == null)
            {
                return false;
            }

            if (isSending == false)
            {
                return (notificaitonData.FileTransferStatus == Data.FileShareStatus.ReceivingFailed);
            }

            return (notificaitonData.FileTransferStatus == Data.FileShareStatus.SendingFailed);
        }

        private void UpdateProgressChanged(SocketFileTransferData fileData, FileShareStatus fileShareStatus, ShareContentsDataContract content)
        {
            content.FileStatus = fileShareStatus;
            fileData.UpdateStatus(content.FileStatus);
            OnProgressChanged(fileData);
        }

        private void UpdateProgressChangedAndResetCompletedBytes(SocketFileTransferData fileData, FileShareStatus fileShareStatus, ShareContentsDataContract content)
        {
            content.FileStatus = fileShareStatus;
            fileData.UpdateStatus(content.FileStatus);
            // Used on failure paths, where the reported progress drops back to zero bytes.
            fileData.FileProgressData.ResetCompletedBytes();
            OnProgressChanged(fileData);
        }

        private void UpdateProgressChangedAndResetPreviousBytes(SocketFileTransferData fileData, FileShareStatus fileShareStatus, ShareContentsDataContract content)
        {
            content.FileStatus = fileShareStatus;
            fileData.UpdateStatus(content.FileStatus);
            // Lowering the previous count by one lets NeedUpdate see a percentage step when
            // previous and current were equal. Example: total 200 with previous and completed both
            // 200 gives 100 vs 100, no report; after the decrement 199 gives 99 vs 100.
            fileData.FileProgressData.PreviousCompletedBytes -= 1;
            OnProgressChanged(fileData);
        }

        private void UpdateProgressChangedWithoutContent(SocketFileTransferData fileData, FileShareStatus fileShareStatus)
        {
            fileData.UpdateStatus(fileShareStatus);
            OnProgressChanged(fileData);
        }

        /// <summary>
        /// The sender uses the default offset 0; the receiver passes its resume offset.
        /// </summary>
        private void OnSendStartCommand(SocketFileTransferData fileData, long offset = 0)
        {
            OnProgressChanged(fileData, needToSendStartCommand: true, offset: offset);
        }

        private void OnSendCompletedCommand(SocketFileTransferData fileData)
        {
            OnProgressChanged(fileData, needToSendCompletedCommand: true);
        }
    }
}
