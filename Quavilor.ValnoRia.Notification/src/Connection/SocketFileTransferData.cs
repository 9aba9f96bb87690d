/*
 * Tracks bytes and status for one transfer at three levels at once: the current file, the folder
 * it belongs to and the whole package. A caller sets up package data from the share list with
 * InitializePackageData, then calls InitializeFolderData and InitializeFileData for each item.
 * Bytes fed through AddCompletedBytes advance all three counters together. The outcome is settled
 * by DeterminateSendingFailed, DeterminateReceivingFailed or UpdateReceiveCompletedFileStatus. The
 * constructor creates the three progress objects once and they are mutated in place, so references
 * obtained from the properties see later changes.
 */
using Quavilor.Foundation.Diagnostics;
using Quavilor.ValnoRia.Notification.Data;
using Quavilor.ValnoRia.Notification.DataContracts;
using Quavilor.ValnoRia.Notification.Managers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Quavilor.ValnoRia.Notification.Connection
{
    public class SocketFileTransferData
    {
        public SocketFileTransferData(string groupId)
        {
            fileProgressData = new FileTransferProgressData();
            folderProgressData = new FileTransferProgressData();
            packageProgressData = new FileTransferProgressData();

            this.groupId = groupId;
        }

        public FileTransferProgressData FileProgressData
        {
            get { return fileProgressData; }
            private set { fileProgressData = value; }
        }

        public FileTransferProgressData FolderProgressData
        {
            get { return folderProgressData; }
            private set { folderProgressData = value; }
        }

        public FileTransferProgressData PackageProgressData
        {
            get { return packageProgressData; }
            private set { packageProgressData = value; }
        }

        public string GroupId
        {
            get { return groupId; }
            set { groupId = value; }
        }

        public string FileName
        {
            get { return fileName; }
            set { fileName = value; }
        }

        public string FilePath
        {
            get { return filePath; }
            set { filePath = value; }
        }

        public string ContentType
        {
            get { return contentType; }
            set { contentType = value; }
        }

        private FileTransferProgressData fileProgressData;
        private FileTransferProgressData folderProgressData;
        private FileTransferProgressData packageProgressData;

        private string groupId = string.Empty;
        private string fileName = string.Empty;
        private string filePath = string.Empty;
        private string contentType = string.Empty;


        public void InitializePackageData(List<ShareContentsDataContract> shareContents)
        {
            // The package id comes from the first share item only. A null list, an empty list or
            // an empty Guid all give an empty id, and the total then comes out as 0.
            packageProgressData.Id = GetCurrentPackageId(shareContents?.FirstOrDefault()?.PackageId ?? Guid.Empty);
            // The id string is passed back in and parsed to a Guid again in
            // GetCurrentPackageTotalBytes.
            packageProgressData.TotalBytes = GetCurrentPackageTotalBytes(shareContents, packageProgressData.Id);
        }

        private string GetCurrentPackageId(Guid packageId)
        {
            if (packageId == Guid.Empty)
            {
                return string.Empty;
            }

            return packageId.ToString();
        }

        private long GetCurrentPackageTotalBytes(List<ShareContentsDataContract> shareContents, string packageId)
        {
            if (packageId != string.Empty)
            {
                // The string is parsed back to a Guid. An empty string never reaches Guid.Parse
                // because of the check above.
                return GetPackageSize(shareContents, Guid.Parse(packageId));
            }

            return 0;
        }

        private long GetPackageSize(List<ShareContentsDataContract> shareContents, Guid packageId)
        {
            if (shareContents == null)
            {
                return 0;
            }

            if (packageId == Guid.Empty)
            {
                return 0;
            }

            // Sums FileSize over every item that has this package id. For example, items of 100,
            // 200 and 300 bytes give 600.
            IEnumerable<ShareContentsDataContract> files = shareContents.Where(x => x.PackageId == packageId);
            if (!files.Any())
            {
                return 0;
            }

            return files.Sum(file => file.FileInfoData.FileSize);
        }

        public bool InitializeFolderData(ShareContentsDataContract content, List<ShareContentsDataContract> shareContents, bool isSending)
        {
            // An item that needs no folder progress clears the folder state and succeeds, so the
            // next folder item starts fresh.
            if (!content.NeedFolderProgress)
            {
                folderProgressData.Reset();
                return true;
            }

            // Folder state carries over across consecutive items with the same UniqueId, so
            // completed bytes build up over the whole folder. A new UniqueId starts over.
            if (folderProgressData.Id != content.UniqueId.ToString())
            {
                folderProgressData.Reset();
                folderProgressData.Id = content.UniqueId.ToString();
            }

            // Returns false when the waiting list already records this item as failed for the
            // current direction. The folder Id has already been set above, so it remains in place
            // even on this early return.
            if (IsFileTransferFailed(content.PackageId, content.ShareId, isSending))
            {
                LogManager.Instance.Write("This file is already failed.");
                return false;
            }

            // The total is computed only while it is still 0, so later items of the same folder
            // reuse the first total.
            if (folderProgressData.TotalBytes == 0)
            {
                folderProgressData.TotalBytes = GetFolderSize(shareContents, content.UniqueId);
            }

            return true;
        }

        private bool IsFileTransferFailed(Guid packageId, string shareId, bool isSending)
        {
            // Without a package id or a share id there is nothing to look up, and the item is
            // treated as not failed.
            if (packageId == Guid.Empty)
            {
                return false;
            }

            if (string.IsNullOrEmpty(shareId))
            {
                return false;
            }

            FileData fileData = NotificationDataManager.Instance.GetFileDataFromWaitingList(packageId.ToString(), shareId);
            if (fileData == null)
            {
                return false;
            }

            // The direction decides which failed status counts. A ReceivingFailed entry does not
            // count while sending, and the reverse holds as well.
            if (isSending)
            {
                return fileData.FileTransferStatus == FileShareStatus.SendingFailed;
            }
            else
            {
                return fileData.FileTransferStatus == FileShareStatus.ReceivingFailed;
            }
        }

        private long GetFolderSize(List<ShareContentsDataContract> shareContents, Guid uniqueId)
        {
            if (shareContents == null)
            {
                return 0;
            }

            // The folder size is the sum of FileSize over every item that shares this UniqueId.
            IEnumerable<ShareContentsDataContract> files = shareContents.Where(x => x.UniqueId == uniqueId);
            if (!files.Any())
            {
                return 0;
            }

            return files.Sum(file => file.FileInfoData.FileSize);
        }

        public void InitializeFileData(ShareContentsDataContract content)
        {
            // File counters are replaced for every item. Unlike folder and package state, file
            // state never carries over.
            fileProgressData.Reset();
            fileProgressData.Id = content.ShareId;
            fileProgressData.TotalBytes = content.FileInfoData.FileSize;
            fileName = content.FileInfoData.FileName;
            filePath = content.FileInfoData.FilePath;
            contentType = content.ContentType;

            LogManager.Instance.Write(string.Format("Target : {0}", filePath));
        }

        public void UpdateStatus(FileShareStatus status)
        {
            fileProgressData.SetStatus(status);
            folderProgressData.SetStatus(status);
            packageProgressData.SetStatus(status);
        }

        public void UpdateFileProgressDataStatus(FileShareStatus status)
        {
            fileProgressData.SetStatus(status);
        }

        /// <summary>
        /// One chunk advances all three levels by the same amount. For example, 4096 bytes adds
        /// 4096 to the file, folder and package completed counts.
        /// </summary>
        public void AddCompletedBytes(long size)
        {
            fileProgressData.CompletedBytes += size;
            folderProgressData.CompletedBytes += size;
            packageProgressData.CompletedBytes += size;
        }

        /// <summary>
        /// Counts the entire current file as done at all three levels in one step. Bytes already
        /// added for this file through AddCompletedBytes would be counted a second time.
        /// </summary>
        public void AddFileTotalBytesInCompletedBytes()
        {
            AddCompletedBytes(fileProgressData.TotalBytes);
        }

        /// <summary>
        /// Stores the current completed count as the previous value at each level.
        /// </summary>
        public void UpdatePreviousCompletedBytes()
        {
            fileProgressData.PreviousCompletedBytes = fileProgressData.CompletedBytes;
            folderProgressData.PreviousCompletedBytes = folderProgressData.CompletedBytes;
            packageProgressData.PreviousCompletedBytes = packageProgressData.CompletedBytes;
        }

        /// <summary>
        /// For example, a total of 1000 with 600 completed gives 400. The result is negative if
        /// more bytes were added than the total.
        /// </summary>
        public long GetRemainedFileSize()
        {
            return (fileProgressData.TotalBytes - fileProgressData.CompletedBytes);
        }

        public bool IsFileCompleted()
        {
            return (fileProgressData.TotalBytes == fileProgressData.CompletedBytes);
        }

        public void DeterminateSendingFailed(List<ShareContentsDataContract> shareContents)
        {
            // Finds the current file by matching the share id that InitializeFileData stored in
            // fileProgressData.Id.
            ShareContentsDataContract content = shareContents?.FirstOrDefault(x => x.ShareId == fileProgressData.Id);

            // When the item is not in the list, the progress is still marked failed and its
            // completed bytes are reset, but no list entry is updated.
            if (content == null)
            {
                fileProgressData.SetStatus(FileShareStatus.SendingFailed);
                fileProgressData.ResetCompletedBytes();
                return;
            }

            // Any shortfall counts as failure. For example, a total of 1000 with 999 completed
            // marks SendingFailed on both the list item and the progress.
            if (fileProgressData.TotalBytes != fileProgressData.CompletedBytes)
            {
                content.FileStatus = FileShareStatus.SendingFailed;
                fileProgressData.SetStatus(FileShareStatus.SendingFailed);
                fileProgressData.ResetCompletedBytes();
                return;
            }

            // A fully sent file is set to Sending rather than a final status, whereas the
            // receiving counterpart sets Received.
            content.FileStatus = FileShareStatus.Sending;
            fileProgressData.SetStatus(FileShareStatus.Sending);
        }

        public void DeterminateReceivingFailed(List<ShareContentsDataContract> shareContents)
        {
            ShareContentsDataContract content = shareContents?.FirstOrDefault(x => x.ShareId == fileProgressData.Id);

            if (content == null)
            {
                fileProgressData.SetStatus(FileShareStatus.ReceivingFailed);
                fileProgressData.ResetCompletedBytes();
                return;
            }

            if (fileProgressData.TotalBytes != fileProgressData.CompletedBytes)
            {
                content.FileStatus = FileShareStatus.ReceivingFailed;
                fileProgressData.SetStatus(FileShareStatus.ReceivingFailed);
                fileProgressData.ResetCompletedBytes();
                return;
            }

            content.FileStatus = FileShareStatus.Received;
            fileProgressData.SetStatus(FileShareStatus.Received);
        }

        public async Task UpdateReceiveCompletedFileStatus()
        {
            (FileShareStatus fileStatus, FileShareStatus folderStatus, FileShareStatus packageStatus) = await GetReceiveCompletedFileStatus();

            fileProgressData.SetStatus(fileStatus);
            folderProgressData.SetStatus(folderStatus);
            packageProgressData.SetStatus(packageStatus);
        }

        private async Task<(FileShareStatus, FileShareStatus, FileShareStatus)> GetReceiveCompletedFileStatus()
        {
            // A canceled file cancels folder and package too; otherwise the file is Received and
            // the others still Receiving unless promoted below.
            FileShareStatus fileStatus = fileProgressData.Status == (int)FileShareStatus.ReceivingCanceled ? FileShareStatus.ReceivingCanceled : FileShareStatus.Received;
            FileShareStatus folderStatus = fileProgressData.Status == (int)FileShareStatus.ReceivingCanceled ? FileShareStatus.ReceivingCanceled : FileShareStatus.Receiving;
            FileShareStatus packageStatus = fileProgressData.Status == (int)FileShareStatus.ReceivingCanceled ? FileShareStatus.ReceivingCanceled : FileShareStatus.Receiving;

            // Waits 200 ms before reading folder and package state, so any changes made to those
            // fields during the pause are included in the result.
            await Task.Delay(200);

            // A level with no id was never set up and reports None.
            if (string.IsNullOrEmpty(folderProgressData.Id))
            {
                folderStatus = FileShareStatus.None;
            }

            if (string.IsNullOrEmpty(packageProgressData.Id))
            {
                packageStatus = FileShareStatus.None;
            }

            // The package and folder are promoted to Received only when they are non-empty and
            // fully counted. For example, a package with a total of 600 and 600 completed becomes
            // Received, while 400 completed stays Receiving. A total of 0 is never promoted.
            if (fileStatus == FileShareStatus.Received)
            {
                if (packageProgressData.TotalBytes > 0 &&
                    packageProgressData.TotalBytes == packageProgressData.CompletedBytes)
                {
                    packageStatus = FileShareStatus.Received;
                }

                if (folderProgressData.TotalBytes > 0 &&
                    folderProgressData.TotalBytes == folderProgressData.CompletedBytes)
                {
                    folderStatus = FileShareStatus.Received;
                }
            }

            return (fileStatus, folderStatus, packageStatus);
        }
    }
}
