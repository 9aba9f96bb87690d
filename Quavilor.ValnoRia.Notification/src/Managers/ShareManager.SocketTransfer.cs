/*
 * Exchanges transfer control messages with the peer and moves on after each file completes. The
 * send side sends text or URL share starts with a stored record, file share starts with '/' paths,
 * socket transfer start messages with a remaining count, and completion messages whose remaining
 * count is recomputed on failure, failing the rest of that file's package or folder. The handle
 * side gets peer messages that release the socket controller through its event handles. File
 * completions update inProgressFileList, raise FileTransferProgressChanged and write single-file
 * or package results to stored data.
 */
using Quavilor.Foundation.Diagnostics;
using Quavilor.ValnoRia.Notification.Connection;
using Quavilor.ValnoRia.Notification.Data;
using Quavilor.ValnoRia.Notification.DataContracts;
using Quavilor.ValnoRia.Notification.Sender;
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
        /// Goes on only for a single text or URL entry. File types return an empty list here,
        /// because no file paths are given, so nothing is sent.
        /// </summary>
        public async Task SendShareContent(string type, string title, string body, Guid shareId, Guid uniqueId, string tag)
        {
            LogManager.Instance.Write("(+)");

            List<ShareContentsDataContract> shareContentsList = await GetShareContentsDataContractList(
                type, title, body, new Point(-1, -1),
                new List<Guid> { shareId }, new List<Guid> { uniqueId }, Guid.Empty, true, null, null, null, null, null, null, "");

            if (shareContentsList == null)
            {
                return;
            }

            if (shareContentsList.Count == 1)
            {
                var shareContents = shareContentsList.FirstOrDefault();
                if (shareContents.ContentType == TextContentType || shareContents.ContentType == UrlContentType)
                {
                    NotificationData notificationData = NotificationData.GetDeferNotificationData(
                        shareContents.TextInfoData.Title, shareContents.TextInfoData.Body,
                        shareContents.ContentType == UrlContentType ? NotificationCategory.URL : NotificationCategory.Text,
                        "", tag, uniqueId, true, shareContents.ShareId, "", 0, "", "", false);

                    await NotificationDataManager.Instance.AddSendingTextUrlData(notificationData, false);

                    // MEMO: It is for avoiding the situation that the pc app which receive the temp file unloads it before the temp file is saved to DB at mobile.
                    await Task.Delay(TimeSpan.FromMilliseconds(200));

                    await FlowSessionManager.Instance.SendFlowMessage(
                        new SendShareStartCommand(shareContentsList));
                }
            }
        }

        /// <summary>
        /// When a relative path exists it replaces FileName, with '\' turned into '/'. Example:
        /// Root\Sub\b.txt is sent as Root/Sub/b.txt, which the receiver splits on '/' to rebuild
        /// folders.
        /// </summary>
        public async Task SendFileShareContent(List<ShareContentsDataContract> shareContentsList)
        {
            LogManager.Instance.Write("(+)");

            List<ShareContentsDataContract> shareData = new List<ShareContentsDataContract>();
            shareData.AddRange(shareContentsList);

            foreach (var i in shareData)
            {
                if (string.IsNullOrEmpty(i.FileInfoData.RelativeFilePath) == false)
                {
                    i.FileInfoData.FileName = i.FileInfoData.RelativeFilePath.Replace('\\', '/');
                }
                
                LogManager.Instance.Write("FileName : " + i.FileInfoData.FileName);
            }

            await FlowSessionManager.Instance.SendFlowMessage(
                new SendShareStartCommand(shareData));
        }

        /// <summary>
        /// A report carries either a start or a completed command, and start is checked first.
        /// </summary>
        public async Task SendSocketTransferMessage(SocketProgressChangedEventArgs e)
        {
            if (e.FileProgressData == null)
            {
                return;
            }

            var status = (FileShareStatus)e.FileProgressData.Status;

            if (e.NeedToSendStartCommand)
            {
                await SendSocketTransferStart(status, e.FileProgressData.Id, e.Offset);
            }
            else if (e.NeedToSendCompletedCommand)
            {
                await SendSocketTransferCompleted(e);
            }
        }

        public async Task SendSocketTransferStart(FileShareStatus status, string shareId, long offset = 0)
        {
            await SendSocketTransferStartResult(status, shareId, inProgressFileList, offset);
        }

        /// <summary>
        /// The remaining count is the number of entries still Connecting plus one for this file.
        /// Example: 3 Connecting gives 4. Sending always reports offset 0, while receiving passes
        /// the offset from the event. Other statuses send nothing.
        /// </summary>
        public async Task SendSocketTransferStartResult(FileShareStatus status, string shareId, List<ShareContentsDataContract> fileList, long offset = 0)
        {
            int remainCount = GetSocketTransferStartRemainCount(fileList);

            switch (status)
            {
                case FileShareStatus.Sending:
                    await FlowSessionManager.Instance.SendFlowMessage(new SendSocketTransferStartCommand(shareId, 0, remainCount));
                    break;
                case FileShareStatus.Receiving:
                    await FlowSessionManager.Instance.SendFlowMessage(new SendSocketTransferStartCommand(shareId, offset, remainCount));
                    break;
            }
        }

        /// <summary>
        /// The remaining count starts as the number of entries still Connecting, and 0 when there
        /// is no list. Failed statuses recount it with the version-specific rules, so the peer
        /// skips the files that were cancelled along with the failed one.
        /// </summary>
        public async Task SendSocketTransferCompleted(SocketProgressChangedEventArgs e)
        {
            if (e.FileProgressData == null)
            {
                return;
            }

            // 성공 및 전체 Share 완료 => true, Share Id, remainCount (from remote) || 
            // 실패 => false, Sahre Id, remainCount (from remote)
            int remainCount = 0;
            var shareId = e.FileProgressData.Id;
            var status = (FileShareStatus)e.FileProgressData.Status;

            if (inProgressFileList == null) // host
            {
                LogManager.Instance.Write(string.Format("inProgressFileList is null. remainCount : {0}", remainCount));
                await SendSocketTransferCompletedResult(e, remainCount);
                return;
            }

            // connectingList is a deferred query over inProgressFileList, so each Count() and each
            // loop sees the statuses at that moment.
            var connectingList = inProgressFileList.Where(x => x.FileStatus == FileShareStatus.Connecting);
            remainCount = connectingList.Count();
            LogManager.Instance.Write(string.Format("Default remainCount = {0} / status : {1} / shareId : {2}", remainCount, status, shareId));

            switch (status)
            {
                case FileShareStatus.SendingFailed:
                case FileShareStatus.ReceivingFailed:
                    if (VersionChecker.Instance.IsTargetDeviceNotificationVersionEqualOrHigherThanThisVersion(13.0))
                    {
                        remainCount = GetCompletedRemainCount(shareId, status, connectingList);
                    }
                    else
                    {
                        remainCount = GetLegacyComplatedRemainCount(shareId, status, connectingList);
                    }

                    LogManager.Instance.Write(string.Format("final remainCount : {0}", remainCount));
                    await SendSocketTransferCompletedResult(e, remainCount); // need to be same with the original event name like cancel file or cancel package/folder
                    break;
                default:
                    await SendSocketTransferCompletedResult(e, remainCount);
                    break;
            }
        }

        /// <summary>
        /// For a file in a package: remaining Connecting minus the package's Connecting files,
        /// minus one more when the file wasn't already failed; then the package's Connecting files
        /// are marked failed. Example: 5 Connecting, 3 of them in the package, file not yet failed
        /// gives 5 - 3 - 1 = 1. A loose file gives the count minus one, counted after its own
        /// status update, unless it had already failed.
        /// </summary>
        private int GetCompletedRemainCount(string shareId, FileShareStatus status, IEnumerable<ShareContentsDataContract> connectingList)
        {
            int remainCount = connectingList.Count();
            var currentFileItem = inProgressFileList.FirstOrDefault(x => x.ShareId == shareId);
            bool isAlreadyFailed = (currentFileItem == null || currentFileItem.FileStatus.IsFailed());
            LogManager.Instance.Write(string.Format("isAlreadyFailed = {0}", isAlreadyFailed));

            if (currentFileItem != null && currentFileItem.PackageId != Guid.Empty)
            {
                var remainedPacakgeFileItems = connectingList.Where(x => x.PackageId == currentFileItem.PackageId);
                if (remainedPacakgeFileItems.Any() == false)
                {
                    return remainCount;
                }

                if (!isAlreadyFailed)
                {
                    remainCount = connectingList.Count() - remainedPacakgeFileItems.Count() - 1;
                    UpdateInProgressFileList(shareId, (status == FileShareStatus.SendingFailed) ? FileShareStatus.SendingFailed : FileShareStatus.ReceivingFailed);
                }
                else
                {
                    remainCount = connectingList.Count() - remainedPacakgeFileItems.Count();
                }

                foreach (var item in remainedPacakgeFileItems)
                {
                    UpdateInProgressFileList(item.ShareId, (status == FileShareStatus.SendingFailed) ? FileShareStatus.SendingFailed : FileShareStatus.ReceivingFailed);
                }

                return remainCount;
            }

            if (isAlreadyFailed) // Already failed - Cancel Delegate or Connection failed
            {
                remainCount = connectingList.Count();
            }
            else
            {
                UpdateInProgressFileList(shareId, (status == FileShareStatus.SendingFailed) ? FileShareStatus.SendingFailed : FileShareStatus.ReceivingFailed);
                remainCount = connectingList.Count() - 1;
            }


            return remainCount;
        }

        /// <summary>
        /// Same arithmetic as GetCompletedRemainCount, but groups by folder ParentId instead of
        /// PackageId. Files without a folder take the single-file arithmetic.
        /// </summary>
        private int GetLegacyComplatedRemainCount(string shareId, FileShareStatus status, IEnumerable<ShareContentsDataContract> connectingList)
        {
            int remainCount = connectingList.Count();
            var currentFileItem = inProgressFileList.FirstOrDefault(x => x.ShareId == shareId);
            bool isAlreadyFailed = (currentFileItem == null || currentFileItem.FileStatus.IsFailed());
            LogManager.Instance.Write(string.Format("isAlreadyFailed = {0}", isAlreadyFailed));

            // Only files with a parent id enter this branch, so the group counted is the rest of
            // that folder that is still connecting.
            if (currentFileItem != null && !string.IsNullOrEmpty(currentFileItem.ParentId))
            {
                var remainedFolderFileItems = connectingList.Where(x => x.ParentId == currentFileItem.ParentId);
                if (remainedFolderFileItems.Any() == false)
                {
                    return remainCount;
                }

                if (!isAlreadyFailed)
                {
                    remainCount = connectingList.Count() - remainedFolderFileItems.Count() - 1;
                    UpdateInProgressFileList(shareId, (status == FileShareStatus.SendingFailed) ? FileShareStatus.SendingFailed : FileShareStatus.ReceivingFailed);
                }
                else
                {
                    remainCount = connectingList.Count() - remainedFolderFileItems.Count();
                }

                foreach (var item in remainedFolderFileItems)
                {
                    UpdateInProgressFileList(item.ShareId, (status == FileShareStatus.SendingFailed) ? FileShareStatus.SendingFailed : FileShareStatus.ReceivingFailed);
                }

                return remainCount;
            }

            if (isAlreadyFailed) // Already failed
            {
                remainCount = connectingList.Count();
            }
            else
            {
                UpdateInProgressFileList(shareId, (status == FileShareStatus.SendingFailed) ? FileShareStatus.SendingFailed : FileShareStatus.ReceivingFailed);
                remainCount = connectingList.Count() - 1;
            }


            return remainCount;
        }

        private int GetSocketTransferStartRemainCount(List<ShareContentsDataContract> fileList)
        {
            int remainCount = 0;
            if (fileList != null)
            {
                remainCount = fileList.Where(x => x.FileStatus == FileShareStatus.Connecting).Count() + 1;
            }
            LogManager.Instance.Write(string.Format("remainCount : {0}", remainCount));

            return remainCount;
        }

        /// <summary>
        /// Text and URL acknowledgements report success, receiving side, and a remaining count of
        /// -1.
        /// </summary>
        public async Task SendTextUrlShareAcknowledge(string shareId)
        {
            await FlowSessionManager.Instance.SendFlowMessage(new SendSocketTransferCompletedCommand(true, shareId, false, -1));
        }

        /// <summary>
        /// Sending counts as success and SendingFailed as failure, both flagged as sender messages.
        /// Received and ReceivingFailed first raise FileTransferProgressChanged and update stored
        /// results, then tell the peer. Other statuses send nothing.
        /// </summary>
        private async Task SendSocketTransferCompletedResult(SocketProgressChangedEventArgs e, int remainCount)
        {
            if (e.FileProgressData == null)
            {
                return;
            }

            var status = (FileShareStatus)e.FileProgressData.Status;
            var shareId = e.FileProgressData.Id;

            switch (status)
            {
                case FileShareStatus.Sending:
                    await FlowSessionManager.Instance.SendFlowMessage(new SendSocketTransferCompletedCommand(true, shareId, true, remainCount));
                    break;
                case FileShareStatus.SendingFailed:
                    await FlowSessionManager.Instance.SendFlowMessage(new SendSocketTransferCompletedCommand(false, shareId, true, remainCount));
                    break;
                case FileShareStatus.ReceivingFailed:
                case FileShareStatus.Received:
                    var isSuccess = (status == FileShareStatus.Received);
                    FileTransferProgressChanged?.Invoke(this, e); // Update Notification
                    UpdateReceiveTransferCompletedResult(e, isSuccess);
                    await FlowSessionManager.Instance.SendFlowMessage(new SendSocketTransferCompletedCommand(isSuccess, shareId, false, remainCount));
                    break;
            }
        }

        /// <summary>
        /// A single file's result is written directly. A package's result is written only on
        /// failure or when the package reaches 100 percent, so a single file's success does not
        /// finish the package.
        /// </summary>
        private async Task UpdateReceiveTransferCompletedResult(SocketProgressChangedEventArgs e, bool isSuccess)
        {
            var fileShareId = e.FileProgressData?.Id;
            if (string.IsNullOrEmpty(fileShareId))
            {
                return;
            }

            var packageShareId = e.PackageProgressData?.Id;
            if (string.IsNullOrEmpty(packageShareId))
            {
                await NotificationDataManager.Instance.UpdateFileTransferCompletedResult(fileShareId, isSuccess, false);
                return;
            }

            bool needUpdatePackageTransferCompletedResult = false;

            if (isSuccess == false)
            {
                needUpdatePackageTransferCompletedResult = true;
            }

            if (e.PackageProgressData?.Percent == 100)
            {
                needUpdatePackageTransferCompletedResult = true;
            }

            if (needUpdatePackageTransferCompletedResult)
            {
                NotificationDataManager.Instance.UpdatePackageTransferCompletedResult(packageShareId, isSuccess, false);
            }
        }

        public void HandleReadyToTransferFile(string shareId, long offset, int remainCount)
        {
            LogManager.Instance.Write("For Start");
            SocketController.Instance.SetStartEventHandle(offset, remainCount);
        }

        /// <summary>
        /// When the direct update reports no match, the waiting list is tried instead.
        /// </summary>
        public async Task HandleTextUrlTransferCompleted(bool isSuccess, string shareId)
        {
            LogManager.Instance.Write("For Completed (Text / URL)");
            if (await NotificationDataManager.Instance.UpdateTextUrlTransferCompletedResult(shareId, isSuccess, true) == false)
            {
                await NotificationDataManager.Instance.UpdateTextUrlTransferCompletedResultUsingWaitingList(shareId);
            }
        }

        // For Completed Event but file transfer(send and receive)
        public async Task HandleFileTransferCompleted(bool isSuccess, string shareId, bool isSend, int remainCount)
        {
            // The send side only releases the socket controller. The receive side first updates
            // the in-progress list, or the waiting list when there is none, then releases it.
            LogManager.Instance.Write("For Completed");

            if (isSend)
            {
                SocketController.Instance.SetCompletedEventHandle(isSuccess, shareId, isSend, remainCount);
                return;
            }

            // receive side host => listening mode
            if (inProgressFileList == null || inProgressFileList?.Any() == false)
            {
                // Resent not finished package or single file
                await UpdateUsingWaitingListAndContinueTransfer(isSuccess, shareId);
            }
            else
            {
                // Normal file list transfer (for host or client)
                await UpdateFileListAndContinueTransfer(isSuccess, shareId);
            }

            // Requiring to change the way which find a transfer finished socket. When A disconnected, B received shareId of A.
            // For the issue. send shareId back to peer
            SocketController.Instance.SetCompletedEventHandle(isSuccess, shareId, isSend, remainCount);
        }

        /// <summary>
        /// Used when no in-progress list exists. A waiting single-file notification continues that
        /// file. A waiting file record with a parent continues its package, using the package's
        /// stored status and writing its result.
        /// </summary>
        private async Task UpdateUsingWaitingListAndContinueTransfer(bool isSuccess, string shareId)
        {
            if (NotificationDataManager.Instance.GetNotificationDataFromWaitingList(shareId) != null) // single file
            {
                await ContinueFileTransfer(isSuccess, shareId);
                return;
            }

            var fileData = NotificationDataManager.Instance.GetFileDataFromWaitingList(shareId);
            if (fileData == null)
            {
                return;
            }

            if (string.IsNullOrEmpty(fileData.GetParentShareId()))
            {
                return;
            }

            var packageData = NotificationDataManager.Instance.GetNotificationDataFromWaitingList(fileData.GetParentShareId());
            await ContinuePackageTransfer(isSuccess, Guid.Parse(packageData.ShareID), shareId, true, packageData.FileTransferStatus);
        }

        /// <summary>
        /// The entry is marked Sent on success and SendingFailed otherwise. An empty PackageId
        /// selects the single-file path.
        /// </summary>
        private async Task UpdateFileListAndContinueTransfer(bool isSuccess, string shareId)
        {
            UpdateInProgressFileList(shareId, isSuccess ? FileShareStatus.Sent : FileShareStatus.SendingFailed);
            var fileContents = inProgressFileList?.FirstOrDefault(x => x.ShareId == shareId);
            if (fileContents == null)
            {
                return;
            }

            if (fileContents.PackageId == Guid.Empty) // Single File
            {
                await ContinueFileTransfer(isSuccess, shareId);
                return;
            }

            // Multi File transfer or Folder
            await ContinuePackageTransfer(isSuccess, fileContents.PackageId, shareId);
        }

        /// <summary>
        /// FileTransferProgressChanged is raised at once; the stored result is written about one
        /// second later on a thread pool timer.
        /// </summary>
        private async Task ContinueFileTransfer(bool isSuccess, string shareId)
        {
            var groupId = await NotificationDataManager.Instance.GetGroupId(Guid.Parse(shareId));

            if (isSuccess)
            {
                FileTransferProgressChanged?.Invoke(this, SocketProgressChangedEventArgs.CreateContinueFileTransferArgs(groupId, shareId, FileShareStatus.Sent)); // notification complete    
            }
            else
            {
                FileTransferProgressChanged?.Invoke(this, SocketProgressChangedEventArgs.CreateContinueFileTransferArgs(groupId, shareId, FileShareStatus.SendingFailed));
            }

            Windows.System.Threading.ThreadPoolTimer.CreateTimer(async (t) =>
            {
                NotificationDataManager.Instance.UpdateFileTransferCompletedResult(shareId, isSuccess, true);
            }, TimeSpan.FromSeconds(1));
        }

        /// <summary>
        /// A failure fails the package. On success, the package counts as Sent only when this file
        /// is the last package entry in inProgressFileList order. Example: with f1, f2, f3,
        /// completing f2 keeps the package Sending, and completing f3 finishes it. The waiting-list
        /// path writes the package's stored status and result instead. Any other success stores
        /// Sending progress with -1 bytes.
        /// </summary>
        private async Task ContinuePackageTransfer(bool isSuccess, Guid packageId, string fileShareId, bool needToUpdatePackageTransferCompletedResult = false, FileShareStatus packageShareStatus = FileShareStatus.Unknown)
        {
            var groupId = await NotificationDataManager.Instance.GetGroupId(packageId);
            if (!isSuccess)
            {
                FileTransferProgressChanged?.Invoke(this, SocketProgressChangedEventArgs.CreateContinuePackageTransferArgs(groupId, packageId.ToString(), FileShareStatus.SendingFailed, fileShareId, FileShareStatus.SendingFailed));
                NotificationDataManager.Instance.UpdatePackageTransferCompletedResult(packageId.ToString(), isSuccess, true);
                return;
            }

            // SocketProgress에서 비동기 처리해주면 가장 늦게 완료된 파일이 Package Progress의 마지막 파일로 보고됨
            // 즉 마지막으로 완료되었지만 실제 가장 마지막 파일이 아닐 수도 있음.
            // fileShareId로 실제 최종 파일을 체크해서 마저 처리해 줌
            if (inProgressFileList?.Where(x => x.PackageId == packageId).LastOrDefault()?.ShareId == fileShareId)
            {
                FileTransferProgressChanged?.Invoke(this, SocketProgressChangedEventArgs.CreateContinuePackageTransferArgs(groupId, packageId.ToString(), FileShareStatus.Sent, fileShareId, FileShareStatus.Sent));
                NotificationDataManager.Instance.UpdatePackageTransferCompletedResult(packageId.ToString(), isSuccess, true);

                return;
            }

            if (needToUpdatePackageTransferCompletedResult)
            {
                FileTransferProgressChanged?.Invoke(this, SocketProgressChangedEventArgs.CreateContinuePackageTransferArgs(groupId, packageId.ToString(), packageShareStatus, fileShareId, FileShareStatus.Sent));
                NotificationDataManager.Instance.UpdatePackageTransferCompletedResult(packageId.ToString(), isSuccess, true);
                return;
            }

            FileTransferProgressChanged?.Invoke(this, SocketProgressChangedEventArgs.CreateContinuePackageTransferArgs(groupId, packageId.ToString(), FileShareStatus.Sending, fileShareId, FileShareStatus.Sent));
            NotificationDataManager.Instance.UpdatePackageAndFilesTransferProgress(packageId.ToString(), FileShareStatus.Sending, -1, InProgressFileList);
        }
    }
}
