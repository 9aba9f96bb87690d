/*
 * Holds the shared state of the share manager and the cleanup helpers. ShareStatus is static, and
 * each read or write takes its lock. Instance is created on first access. Three task queues keep
 * socket progress, start and stop work, and peer commands apart. shareQueue holds pending batches
 * under shareQueueLock, and receivedShareStartIds records share starts received but not yet
 * readied. The cleanup methods handle the peer's report of stopped files by updating stored
 * progress and sending stop commands for single files, packages or folders.
 */
using Quavilor.Collections.Generic;
using Quavilor.Foundation.Diagnostics;
using Quavilor.Microsoft;
using Quavilor.Microsoft.Office;
using Quavilor.ValnoRia.Notification.Configuration;
using Quavilor.ValnoRia.Notification.Connection;
using Quavilor.ValnoRia.Notification.Data;
using Quavilor.ValnoRia.Notification.DataContracts;
using Quavilor.ValnoRia.Notification.Sender;
using Quavilor.ValnoRia.Version;
using Quavilor.Storage;
using Quavilor.Threading;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Quavilor.ValnoRia.Notification.Managers
{
    public partial class ShareManager
    {
        /// <summary>
        /// These three names are compared with the recorded foreground process name in
        /// InsertFileInOffice.
        /// </summary>
        private const string WordProcessName = "WINWORD";
        private const string ExcelProcessName = "EXCEL";
        private const string PowerPointProcessName = "POWERPNT";
        private static ShareManager instance;
        private static readonly object shareStatusLock = new object();
        private static ShareStatus shareStatus = ShareStatus.None;
        private static readonly object shareQueueLock = new object();
        private static readonly object shareStartIdLock = new object();
        /// <summary>
        /// Kept in order; an id recorded again is moved to the end.
        /// </summary>
        private static List<string> receivedShareStartIds = new List<string>();
        /// <summary>
        /// -1 and empty strings mean no drop target is recorded.
        /// </summary>
        private int droppedProcessId = -1;
        private string droppedProcessName = string.Empty;
        private string droppedWindowTitle = string.Empty;
        /// <summary>
        /// progressQueue orders socket progress, taskQueue orders start and stop, and commandQueue
        /// orders peer commands; each is created with a count of 1.
        /// </summary>
        private TaskQueue progressQueue = new TaskQueue(1);
        /// <summary>
        /// Each list is one batch from one share start, and ProcessSocketConnected takes a batch as
        /// a whole.
        /// </summary>
        private DualQueue<List<ShareContentsDataContract>> shareQueue = new DualQueue<List<ShareContentsDataContract>>();
        private TaskQueue taskQueue = new TaskQueue(1);
        private TaskQueue commandQueue = new TaskQueue(1);
        /// <summary>
        /// The first file id of the last received start, read by
        /// IsOnlyForUiUpdateAboutReceivingFiles.
        /// </summary>
        private string previousFileShareId = string.Empty;

        /// <summary>
        /// Raised on a thread pool task by OnFileTransferFinished, never on the caller's thread.
        /// </summary>
        public event EventHandler<FileShareFailedReason> FileTransferFinished;

        public static ShareStatus ShareStatus
        {
            get
            {
                lock (shareStatusLock)
                {
                    return shareStatus;
                }
            }
            set
            {
                lock (shareStatusLock)
                {
                    shareStatus = value;
                }
            }
        }

        /// <summary>
        /// Created on the first read, with no lock around the null check.
        /// </summary>
        public static ShareManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new ShareManager();
                }

                return instance;
            }
        }

        /// <summary>
        /// Set when a batch is readied and cleared by ResetInternalValues.
        /// </summary>
        private bool isFileSharing = false;

        public bool IsFileSharing
        {
            get
            {
                return isFileSharing;
            }
            set
            {
                isFileSharing = value;
            }
        }

        /// <summary>
        /// Non-null while a batch runs on the socket; WaitAndStartFileTransfer starts only when it
        /// is null.
        /// </summary>
        private List<ShareContentsDataContract> currentFileTransferList = null;

        public List<ShareContentsDataContract> CurrentFileTransferList
        {
            get { return currentFileTransferList; }
        }

        /// <summary>
        /// null until the first batch is readied; StopFileTransfer takes the list and sets it back
        /// to null.
        /// </summary>
        private List<ShareContentsDataContract> inProgressFileList = null;

        public List<ShareContentsDataContract> InProgressFileList
        {
            get
            {
                return inProgressFileList;
            }
        }

        /// <summary>
        /// Content types are compared as exact, case-sensitive strings.
        /// </summary>
        private const string FileContentType = "FILE";
        private const string DropFileContentType = "DROP";
        private const string UrlContentType = "URL";
        private const string TextContentType = "TEXT";

        /// <summary>
        /// Unknown share ids are ignored. The percent is stored only when it is 0 or more, so -1
        /// keeps the old value, and bytes only when above zero. IsFailed is set by a failed status
        /// and never cleared here. Example: a later Sent status leaves an earlier IsFailed true.
        /// </summary>
        private void UpdateInProgressFileList(
            string shareId,
            FileShareStatus status,
            int percent = -1,
            long completedBytes = 0)
        {
            var shareContents = inProgressFileList?.FirstOrDefault(x => x.ShareId == shareId);
            if (shareContents == null)
            {
                return;
            }

            shareContents.FileStatus = status;

            if (percent >= 0)
            {
                shareContents.Percent = percent;
            }

            if (status.IsFailed())
            {
                shareContents.IsFailed = true;
            }

            if (completedBytes > 0)
            {
                shareContents.completedFileBytes = completedBytes;
            }
        }

        /// <summary>
        /// A non-empty drop folder path measures the drop folder; otherwise the incoming folder.
        /// </summary>
        public long GetFreeSpace(string dropFolderPath)
        {
            if (!string.IsNullOrEmpty(dropFolderPath))
            {
                return GetFreeSpaceFromDropFolder();
            }

            return FileManager.GetFreeSpace(FlowFolders.IncomingFolder);
        }

        /// <summary>
        /// Returns the second segment when the path has at least three. Example: Root\Sub\b.txt
        /// gives Sub, and Root\b.txt gives an empty string.
        /// </summary>
        private string GetSubFolderNameForOnlyOneFolder(string relativePath)
        {
            string[] subFolders = relativePath.Split('\\');
            return subFolders.Length > 2 ? subFolders[1] : string.Empty;
        }

        /// <summary>
        /// Only the first id and the first status decide the path. A stored single-file
        /// notification takes the one-file cleanup. Otherwise all stored file progress is updated,
        /// and a receiving failure on part of a set sends stops: by package when a file record
        /// exists, else one stop per id. Exceptions are logged and swallowed.
        /// </summary>
        public async Task CleanUpFileTransferStatus(List<Guid> shareIds, List<int> statusList, bool isAllShareStop)
        {
            LogManager.Instance.Write("(+)");

            try
            {
                var firstId = shareIds?.FirstOrDefault();
                // firstId is a nullable Guid, so an empty or null list gives null here.
                if (firstId == null)
                {
                    return;
                }

                FileShareStatus firstStatus = GetFirstFileShareStatusFromStatusList(statusList);
                if (firstStatus == FileShareStatus.Unknown)
                {
                    return;
                }

                var isBasedOnNotification = await NotificationDataManager.Instance.GetNotificationByShareId(firstId.ToString(), true) != null;
                if (isBasedOnNotification == true)
                {
                    await CleanUpForOnlyOneFile(isAllShareStop, firstId, firstStatus);
                    return;
                }

                NotificationDataManager.Instance.UpdateFilesTransferProgress(shareIds, statusList, false);

                // should send stop command to the host side if one file or not all files should send share stop command if a set of files.
                if (isAllShareStop == false && firstStatus == FileShareStatus.ReceivingFailed)
                {
                    var shareId = await NotificationDataManager.Instance.GetFileDataByShareId(firstId.ToString());
                    if (shareId == null)
                    {
                        await CleanUpUsingShareIds(shareIds);
                        return;
                    }

                    await CleanUpForPackage(shareId);
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.Write(ex.StackTrace);
                LogManager.Instance.Write(ex.Message);
            }
        }

        private FileShareStatus GetFirstFileShareStatusFromStatusList(List<int> statusList)
        {
            var firstStatus = statusList?.FirstOrDefault();
            if (firstStatus == null)
            {
                return FileShareStatus.Unknown;
            }
            return (FileShareStatus)firstStatus.Value;
        }

        /// <summary>
        /// A stop goes to the peer only for a receiving failure that is not part of a whole-session
        /// stop.
        /// </summary>
        private async Task CleanUpForOnlyOneFile(bool isAllShareStop, Guid? firstId, FileShareStatus firstStatus)
        {
            LogManager.Instance.Write("Clean up only one file");

            // Cancel(Close) single file transfer
            NotificationDataManager.Instance.UpdateFileTransferProgress(
                firstId.ToString(),
                firstStatus,
                -1,
                "",
                false);

            if (firstStatus == FileShareStatus.ReceivingFailed && isAllShareStop == false)
            {
                await FlowSessionManager.Instance.SendFlowMessage(
                    new SendShareStopCommand(firstId.ToString()));
            }
        }

        /// <summary>
        /// One stop command per id, sent in list order.
        /// </summary>
        private async Task CleanUpUsingShareIds(List<Guid> shareIds)
        {
            // Close Multi files transfer or All files transfer
            LogManager.Instance.Write("No Notification & File Data");

            if (shareIds == null || shareIds?.Any() == false)
            {
                return;
            }

            for (int i = 0; i < shareIds.Count(); i++)
            {
                await FlowSessionManager.Instance.SendFlowMessage(
                    new SendShareStopCommand(shareIds[i].ToString()));
            }
        }

        /// <summary>
        /// Returns without action when there is no parent package, no stored package notification,
        /// or no files in it.
        /// </summary>
        private async Task CleanUpForPackage(FileData firstFileData)
        {
            if (firstFileData.GetParentShareId() == null)
            {
                LogManager.Instance.Write("No Parent Package Id");
                return;
            }

            var packageNotification = await NotificationDataManager.Instance.GetNotificationByShareId(firstFileData.GetParentShareId(), true);
            if (packageNotification == null)
            {
                LogManager.Instance.Write("No Package Data");
                return;
            }

            if (packageNotification.Files == null || packageNotification.Files?.Any() == false)
            {
                LogManager.Instance.Write("Null Or Empty Package Files");
                return;
            }

            await SendShareStopCommandForPackage(packageNotification);
        }

        /// <summary>
        /// Peers at version 13.0 or higher get one stop, naming the first file's folder or the file
        /// itself. Legacy peers get one per loose file and one per change of folder. Example: a
        /// (loose), b and c (folder F), d (loose) give stops for a, F, d.
        /// </summary>
        private async Task SendShareStopCommandForPackage(NotificationData packageNotification)
        {
            LogManager.Instance.Write("Clean up files or folder(s)");

            bool isForMultiFileTransfer = Quavilor.ValnoRia.Version.VersionChecker.Instance.IsTargetDeviceNotificationVersionEqualOrHigherThanThisVersion(13.0);

            if (isForMultiFileTransfer == true)
            {
                var firstData = packageNotification.Files.FirstOrDefault();

                string shareStopShareId = firstData.FolderId != Guid.Empty ? firstData.FolderId.ToString() : firstData.ShareID;
                await FlowSessionManager.Instance.SendFlowMessage(new SendShareStopCommand(shareStopShareId));
            }
            else
            {
                Guid parentId = Guid.Empty;
                foreach (var f in packageNotification.Files) // Multi file 보내는 경우
                {
                    // send share stop
                    if (f.FolderId == Guid.Empty) // file
                    {
                        parentId = Guid.Empty;
                        await FlowSessionManager.Instance.SendFlowMessage(new SendShareStopCommand(f.ShareID));
                    }
                    else if (parentId != f.FolderId)
                    {
                        parentId = f.FolderId;
                        await FlowSessionManager.Instance.SendFlowMessage(new SendShareStopCommand(f.FolderId.ToString()));
                    }
                }
            }
        }

        public int GetSharingFilesCount()
        {
            if (inProgressFileList != null)
            {
                return inProgressFileList.Count;
            }
            return 0;
        }

        /// <summary>
        /// Removing before adding keeps each id once and moves a repeated id to the end.
        /// </summary>
        public void SetReceivedShareStartId(string shareId)
        {
            lock (shareStartIdLock)
            {
                // New last
                if (receivedShareStartIds.Contains(shareId) == true)
                {
                    receivedShareStartIds.Remove(shareId);
                }
                receivedShareStartIds.Add(shareId);
            }
        }

        public void RemoveReceivedShareStartId(string shareId)
        {
            lock (shareStartIdLock)
            {
                if (receivedShareStartIds.Contains(shareId) == true)
                {
                    receivedShareStartIds.Remove(shareId);
                }
            }
        }

        public void ClearReceivedShareStartId()
        {
            lock (shareStartIdLock)
            {
                receivedShareStartIds.Clear();
            }
        }

        public bool HasAnyReceivedShareStartIds()
        {
            lock (shareStartIdLock)
            {
                return receivedShareStartIds.Any();
            }
        }

        /// <summary>
        /// A null or empty id returns false without taking the lock.
        /// </summary>
        public bool ContainsReceivedShareStartId(string shareId)
        {
            if (string.IsNullOrEmpty(shareId))
            {
                return false;
            }

            lock (shareStartIdLock)
            {
                return receivedShareStartIds.Contains(shareId);
            }
        }
    }
}
