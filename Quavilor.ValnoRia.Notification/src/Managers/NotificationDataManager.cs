/*
 * Stores notification records and file-transfer records in one local SQLite file, and answers most
 * queries from two in-memory lists that mirror its two tables. Every write goes through
 * SQLiteAsyncManager. Its Completed event runs SQLiteManager_Completed, which reloads both lists,
 * stamps LatestUpdatedTime and passes the changed ids to FlowSessionManager when the write asked
 * for an event. Active file transfers are also kept in a waiting list. Progress and cancel calls
 * change those objects in place and write them only once the package or share counts as finished.
 * Because the reload waits 200 ms after each completion, a read made right after a write can still
 * return the earlier rows.
 */
using Quavilor.Data.SQLite;
using Quavilor.Foundation.Diagnostics;
using Quavilor.ValnoRia.Notification.Connection;
using Quavilor.ValnoRia.Notification.Data;
using Quavilor.ValnoRia.Notification.Configuration;
using Quavilor.ValnoRia.Notification.DataContracts;
using Quavilor.ValnoRia.Notification.Messages;
using Quavilor.Storage;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Collections;

namespace Quavilor.ValnoRia.Notification.Managers
{
    public class NotificationDataManager
    {
        /// <summary>
        /// Compared with PackageName in NotificationExist. For this one package, a record with the
        /// same title and content in the same group counts as existing even when its Ticks differ.
        /// </summary>
        private const string QuavilorAccountPackageName = "com.osp.app.signin";
        /// <summary>
        /// Compared for exact equality in SetReplyEnableIfNullKey, both with the caller's package
        /// name and with each stored PackageName.
        /// </summary>
        private const string WhatsAppPackagePartialName = "com.whatsapp";

        private static NotificationDataManager instance;
        /// <summary>
        /// Every SQLite call in this class passes this path, so the NotificationData and FileData
        /// tables share the one Notifications.db file under the local folder.
        /// </summary>
        private readonly string DatabaseFilePath = FlowFolders.LocalFolder + @"\Notifications.db";

        /// <summary>
        /// Holds text and URL shares added by AddSendingTextUrlData. An entry leaves when
        /// UpdateTextUrlTransferCompletedResult or
        /// UpdateTextUrlTransferCompletedResultUsingWaitingList sees its ShareID, or when
        /// ClearWaitList runs.
        /// </summary>
        private List<NotificationData> textUrlWaitingList = new List<NotificationData>();
        /// <summary>
        /// Holds file transfers that are still being tracked, one per ShareID, because
        /// AddDataInFileWaitingList removes any entry with the same ShareID before adding. Progress
        /// and cancel methods change these objects in memory and persist them only through the
        /// finished-status paths.
        /// </summary>
        private List<NotificationData> fileWaitingList = new List<NotificationData>();

        /// <summary>
        /// Compared with SQLiteCompletedEventArgs.DataType in the Completed handler to choose
        /// whether completed objects are read as NotificationData or as FileData.
        /// </summary>
        private const string NotificationDataType = "NotificationData";
        private const string FileDataType = "FileData";
        /// <summary>
        /// Cache of the whole NotificationData table. GetNotificationDataList fills it on first
        /// use, and UpdateDatabaseList replaces it after each database completion. Most lookups
        /// here filter this list with LINQ instead of querying SQLite.
        /// </summary>
        private List<NotificationData> notificationDataList;
        /// <summary>
        /// Cache of the FileData table, handled like notificationDataList.
        /// DeleteLegacyResendSingleFileData and DeleteLegacyResendFolderData read this field
        /// directly, so they depend on DeleteDuplicatedFileData loading it first.
        /// </summary>
        private List<FileData> fileDataList;

        /// <summary>
        /// UTC ticks of the last cache reload. It starts at construction time, so readers always
        /// get a value before any write completes.
        /// </summary>
        private long latestUpdatedTime = DateTime.UtcNow.Ticks;

        public static NotificationDataManager Instance
        {
            get
            {
                // The shared instance is created on first access through this property.
                if (instance == null)
                {
                    instance = new NotificationDataManager();
                }

                return instance;
            }
        }

        /// <summary>
        /// Lets callers compare against a value they saved earlier to tell whether the caches have
        /// been reloaded since.
        /// </summary>
        public long LatestUpdatedTime
        {
            get
            {
                return latestUpdatedTime;
            }
        }

        /// <summary>
        /// Only subscribes to database completions. Both caches load lazily on the first call to
        /// GetNotificationDataList or GetFileDataList.
        /// </summary>
        public NotificationDataManager()
        {
            RegisterSQLiteManagerCompletedEvent();
        }

        // AddData
        #region [AddData]
        public async Task AddData(NotificationData data, bool needEvent = true)
        {
            // The log entry is written before the duplicate sweep, so it records the incoming item
            // even when the sweep deletes older ones. The sweep runs before the insert, so it only
            // sees rows that were already stored.
            LogManager.Instance.WriteNotificationDataAdder(data.Group + " | " + data.Tag, data.UniqueID.ToString(), data.ShareID, data.FlowKey, "AddData");
            await DeleteDuplicatedData(data);

            // needEvent travels with the insert to the Completed handler and decides whether
            // FlowSessionManager is told about it.
            await SQLiteAsyncManager.Insert<NotificationData>(data, DatabaseFilePath, needEvent);
        }

        public async Task AddOrReplaceData(NotificationData data, bool needEvent = true)
        {
            LogManager.Instance.WriteNotificationDataAdder(data.Group + " | " + data.Tag, data.UniqueID.ToString(), data.ShareID, data.FlowKey, "AddOrReplaceData");
            // Skips the duplicate sweep that AddData runs. InsertOrReplace overwrites an existing
            // row that has the same key.
            await SQLiteAsyncManager.InsertOrReplace(data, DatabaseFilePath, needEvent);
        }

        public async Task AddSendingTextUrlData(NotificationData data, bool needEvent)
        {
            // The object is kept so that UpdateTextUrlTransferCompletedResultUsingWaitingList can
            // later mark it Sent and write it back, even without a cached row.
            textUrlWaitingList.Add(data);
            await AddData(data, needEvent);
        }

        public async Task AddDatas(List<NotificationData> datas, bool needEvent = true, bool addInWaitList = false)
        {
            foreach (var d in datas)
            {
                // Only file records enter the file waiting list. Records of other categories in
                // the same batch are just swept and stored.
                if (addInWaitList && (d.NotiCategory == NotificationCategory.File))
                {
                    AddDataInFileWaitingList(d);
                }

                LogManager.Instance.WriteNotificationDataAdder(d.Group + " | " + d.Tag, d.UniqueID.ToString(), d.ShareID, d.FlowKey, "AddDatas");
                // Each record is swept for duplicates one at a time, and then the whole list is
                // inserted in a single batch call.
                await DeleteDuplicatedData(d);
            }

            await SQLiteAsyncManager.InsertAll(datas, DatabaseFilePath, needEvent);
        }

        public async Task AddDatasWithChildren(List<NotificationData> datas, bool needEvent = true, bool addInWaitList = false)
        {
            foreach (var d in datas)
            {
                if (addInWaitList && (d.NotiCategory == NotificationCategory.File))
                {
                    AddDataInFileWaitingList(d);
                }

                LogManager.Instance.WriteNotificationDataAdder(d.Group + " | " + d.Tag, d.UniqueID.ToString(), d.ShareID, d.FlowKey, "AddDatasWithChildren");
                await DeleteDuplicatedData(d);
            }

            // The with-children insert is used for package records built by AddMultipleFileData,
            // whose FileData items sit in Files.
            await SQLiteAsyncManager.InsertAllWithChildren(datas, DatabaseFilePath, needEvent);
        }

        private void AddDataInFileWaitingList(NotificationData data)
        {
            // Replacing any entry with the same ShareID keeps at most one waiting object per
            // share, so later progress updates reach the newest object.
            RemoveDataInFileWaitingList(data);
            fileWaitingList.Add(data);
        }

        /// <summary>
        /// Returns fileInfo.CreatedTicks. Both builders also pass this value as the Tag of every
        /// record they create, so the caller receives the key that groups this transfer's records.
        /// </summary>
        public string AddFileData(bool isMultipleFileTransfer, FileTransferInfo fileInfo)
        {
            if (!isMultipleFileTransfer)
            {
                return AddSingleFileData(fileInfo);
            }
            else
            {
                return AddMultipleFileData(fileInfo);
            }
        }

        public string AddSingleFileData(FileTransferInfo fileInfo)
        {
            var dataList = new List<NotificationData>();

            // Builds one independent record per file. Each record takes its ShareID from
            // FileGuids, or an empty string when FileGuids is null.
            for (int i = 0; i < fileInfo.FileNames.Count; i++)
            {
                NotificationData noti = GetSingleFileTransferData(i, fileInfo);
                dataList.Add(noti);
            }

            // An empty FileNames list stores nothing but still returns the tag.
            if (dataList.Count == 0)
            {
                return fileInfo.CreatedTicks;
            }

            LogManager.Instance.WriteAddSingleFileData(dataList.First().Content, "AddSingleFileData");
            // The records are flagged for the file waiting list and inserted without raising the
            // update event.
            AddDatas(dataList, false, true);
            LogManager.Instance.Write("Done", "AddSingleFileData");
            return fileInfo.CreatedTicks;
        }

        public string AddMultipleFileData(FileTransferInfo fileInfo)
        {
            var dataList = new List<NotificationData>();

            ulong totalFileSize = 0;
            NotificationData packageNotificationData = null;

            // The package record is built only on the first pass, from file 0. Later passes only
            // add FileData children to it.
            for (int i = 0; i < fileInfo.FileNames.Count; i++)
            {
                if (packageNotificationData == null)
                {
                    packageNotificationData = GetMultipleFileTransferData(i, fileInfo);
                }

                // Each optional array is read only when present. A missing array gives an empty
                // string or Guid.Empty, so a caller may leave out tokens, GUIDs, relative paths or
                // folder ids.
                FileData fileData = FileData.GetFileData(fileInfo.FileNames[i], fileInfo.FileSizes[i],
                    fileInfo.FileGuids != null ? fileInfo.FileGuids[i].ToString() : string.Empty,
                    fileInfo.RelativeFilePaths != null ? fileInfo.RelativeFilePaths[i] : string.Empty,
                    fileInfo.FileTokens != null ? fileInfo.FileTokens[i] : string.Empty,
                    fileInfo.UniqueIds != null ? fileInfo.UniqueIds[i] : Guid.Empty,
                    fileInfo.FolderGuids != null ? fileInfo.FolderGuids[i] : Guid.Empty,
                    fileInfo.IsSending);

                // Every child is linked to the package through PackageId, which is also the
                // package record's ShareID. GetFileDataListByParentShareId and the legacy resend
                // cleanup find sibling files through this link.
                fileData.SetParentShareId(fileInfo.PackageId.ToString());
                packageNotificationData.Files.Add(fileData);
                // The package size is the sum of all file sizes. For files of 100 and 250 bytes,
                // the record's FileSize becomes "350".
                totalFileSize = totalFileSize + fileInfo.FileSizes[i];
            }

            // A null here means FileNames was empty, so no package was built.
            if (packageNotificationData == null)
            {
                return fileInfo.CreatedTicks;
            }

            packageNotificationData.FileSize = totalFileSize.ToString();
            dataList.Add(packageNotificationData);
            LogManager.Instance.Write("packageNotificationData.FileSize : " + packageNotificationData.FileSize, "AddMultipleFileData");

            // The package is stored together with its FileData children, added to the waiting
            // list, and inserted without an update event.
            AddDatasWithChildren(dataList, false, true);
            LogManager.Instance.Write("Done", "AddMultipleFileData");
            return fileInfo.CreatedTicks;
        }

        private NotificationData GetSingleFileTransferData(int index, FileTransferInfo fileInfo)
        {
            // UniqueIds and FileSizes are indexed with no null check, so they must be at least as
            // long as FileNames. Each single-file record is built with isMultiFileTransfer set to
            // false.
            return CreateTransferNotificationData(fileInfo.FileNames[index],
                  fileInfo.CreatedTicks, fileInfo.UniqueIds[index], fileInfo.IsSending,
                  fileInfo.FileGuids != null ? fileInfo.FileGuids[index].ToString() : string.Empty,
                  fileInfo.FileTokens != null ? fileInfo.FileTokens[index] : string.Empty,
                  fileInfo.FileSizes[index], fileInfo.RelativeFilePaths != null ? fileInfo.RelativeFilePaths[index] : string.Empty,
                  false, GetDropFolderPath(index, fileInfo.DropFolderPaths, fileInfo.IsSending));
        }

        private NotificationData GetMultipleFileTransferData(int index, FileTransferInfo fileInfo)
        {
            // Unlike a single file, whose ShareID comes from its own GUID, the package record uses
            // PackageId as its ShareID. Its title comes from GetMultipleFileName.
            return CreateTransferNotificationData(GetMultipleFileName(index, fileInfo), fileInfo.CreatedTicks,
                    fileInfo.UniqueIds[index], fileInfo.IsSending, fileInfo.PackageId.ToString(),
                     fileInfo.FileTokens != null ? fileInfo.FileTokens[index] : string.Empty,
                     fileInfo.FileSizes[index], fileInfo.RelativeFilePaths != null ? fileInfo.RelativeFilePaths[index] : string.Empty,
                     true, GetDropFolderPath(index, fileInfo.DropFolderPaths, fileInfo.IsSending));
        }

        /* pass folder path if all files have same folder path. Otherwise pass ""
         *  ex)
         *  - all same
         *  1200x630bb.png
         *  image/1200x630bb.png
         *  => row files 
         *
         *  - have root path
         *  C:\Users\user\Flow1\1200x630bb.png
         *  C:\Users\user\Flow1\images\1200x630bb.png
         *  => select folder root path (C:\Users\user\Flow1\)
         *
         *  - empty or all different
         *  C:\Users\user\Flow1\1200x630bb.png
         *  C:\Users\user\Flow2\images\1200x630bb.png
         *  => file path as title
         */
        private string GetMultipleFileName(int index, FileTransferInfo fileInfo)
        {
            // AddMultipleFileData reaches here only on its first pass, so index is 0 and the title
            // is based on the first file.
            var folderPathOrFirstFileName = GetMultipleFileFolderPathOrName(index, fileInfo);

            if (!string.IsNullOrEmpty(folderPathOrFirstFileName))
            {
                return folderPathOrFirstFileName;
            }

            // Falls back to the first file name when no folder path or name could be derived.
            return fileInfo.FileNames.FirstOrDefault();
        }

        private string GetMultipleFileFolderPathOrName(int index, FileTransferInfo fileInfo)
        {
            if (fileInfo.IsSending)
            {
                // host -> target scenario
                if (fileInfo.RelativeFilePaths != null)
                {
                    return fileInfo.FileNames[index].Replace(fileInfo.RelativeFilePaths[index], "") +
                        fileInfo.RelativeFilePaths[index].Split('\\').FirstOrDefault();
                }
                else
                {
                    return string.Empty;
                }
            }
            else
            {
                if (fileInfo.RelativeFilePaths == null)
                {
                    return string.Empty;
                }

                // target -> host scenario
                return fileInfo.RelativeFilePaths[index].Split('\\').FirstOrDefault();
            }
        }

        /* add dropFolderPath only on receiver side for open folder behind stream sharing card when all files are received
         * if it's not included, mined share card's open folder button does't work
         */
        private string GetDropFolderPath(int index, List<string> dropFolderPaths, bool isMine)
        {
            // On the receiving side, the drop path at the same index as the file is returned. A
            // null or empty list gives an empty string.
            if (!isMine)
            {
                if (!(dropFolderPaths?.Count > 0))
                {
                    return string.Empty;
                }

                return dropFolderPaths[index];
            }

            return string.Empty;
        }

        /// <summary>
        /// Every transfer record uses the shared-contents toast icon and a title that names this
        /// device through NotificationConnection.DeviceName. The remaining arguments go to
        /// GetDeferNotificationData in a different order from this method's parameters.
        /// </summary>
        public NotificationData CreateTransferNotificationData(string fileName, string tag, Guid uniqueId, bool isMine = false, string shareId = "",
            string fileToken = "", ulong fileSize = 0, string relativeFilePath = "",
            bool isMultiFileTransfer = false, string dropFolderPath = "")
        {
            var iconPath = NotificationData.SharedContentsToastIconPath;

            return NotificationData.GetDeferNotificationData($"File shared via {NotificationConnection.DeviceName}", fileName, NotificationCategory.File,
                iconPath, tag, uniqueId, isMine, shareId, fileToken, fileSize, relativeFilePath, dropFolderPath, isMultiFileTransfer);
        }
        #endregion

        // Cancel
        #region [Cancel]
        public async Task CancelPackageAndFiles(string packageId, bool needUpdate = true)
        {
            if (string.IsNullOrEmpty(packageId))
            {
                return;
            }

            // Only packages still in the file waiting list are handled. A package that has already
            // left the list is not changed.
            var packageTarget = fileWaitingList.FirstOrDefault(n => n.ShareID == packageId);
            if (packageTarget == null)
            {
                return;
            }

            // The canceled status follows direction: a package sent from here becomes
            // SendingCanceled, and a received one becomes ReceivingCanceled.
            FileShareStatus result = packageTarget.IsMine ? FileShareStatus.SendingCanceled : FileShareStatus.ReceivingCanceled;
            packageTarget.FileTransferStatus = result;

            if (packageTarget.Files == null)
            {
                // A package without children is written immediately, using needUpdate as the event
                // flag.
                await SQLiteAsyncManager.InsertOrReplaceWithChildren(packageTarget, DatabaseFilePath, needUpdate);
                return;
            }

            // Files that are Sent or Received, or whose completed size equals their size, keep
            // their status; only the others are canceled. Example: in a package with files at 100
            // of 100 bytes and 40 of 100 bytes, only the second file is canceled.
            var fileTargets = packageTarget.Files.Where(f => f.FileTransferStatus != FileShareStatus.Sent && f.FileTransferStatus != FileShareStatus.Received &&
                                                                f.CompletedFileSize != f.FileSize);
            // When every file has already completed, the method returns here and the canceled
            // package status is not written to the database.
            if ((fileTargets == null) || !fileTargets.Any())
            {
                return;
            }

            foreach (var fileTarget in fileTargets)
            {
                fileTarget.FileTransferStatus = result;
            }

            LogManager.Instance.Write($"count : {fileTargets.Count()}, status set to {result}", "CancelPackageAndFiles");
            // CheckAllPackageFilesFinished replaces the package status only when every file counts
            // as finished. The write below then goes through the finished-only gate.
            CheckAllPackageFilesFinished(packageTarget);
            await UpdateFinishedFileDataInDatabase(packageTarget);
        }

        public async Task CancelFileOfPackage(string packageId, string shareId, bool needUpdate = true)
        {
            if (string.IsNullOrEmpty(packageId))
            {
                return;
            }

            var packageTarget = fileWaitingList.FirstOrDefault(n => n.ShareID == packageId);
            if (packageTarget == null)
            {
                return;
            }

            if (packageTarget.Files == null)
            {
                return;
            }

            var fileTarget = packageTarget.Files.FirstOrDefault(f => f.ShareID == shareId);
            if (fileTarget == null)
            {
                return;
            }

            FileShareStatus result = packageTarget.IsMine ? FileShareStatus.SendingCanceled : FileShareStatus.ReceivingCanceled;

            fileTarget.FileTransferStatus = result;
            // The package itself becomes canceled only when every file's status counts as failed.
            // Otherwise, one canceled file leaves the package status to
            // CheckAllPackageFilesFinished.
            if (packageTarget.Files.All(f => f.FileTransferStatus.IsFailed()))
            {
                packageTarget.FileTransferStatus = result;
            }

            LogManager.Instance.Write($"status set to {result} - file Status : {fileTarget.FileTransferStatus}, package Status : {packageTarget.FileTransferStatus}", "CancelFileOfPackage");

            CheckAllPackageFilesFinished(packageTarget);
            await UpdateFinishedFileDataInDatabase(packageTarget);
        }

        public async Task CancelFolderOfPackage(string packageId, string folderId, bool needUpdate = true)
        {
            if (string.IsNullOrEmpty(packageId))
            {
                return;
            }

            var packageTarget = fileWaitingList.FirstOrDefault(n => n.ShareID == packageId);
            if (packageTarget == null)
            {
                return;
            }

            if (packageTarget.Files == null)
            {
                return;
            }

            // folderId is compared with the Guid's default string form, which is lowercase with
            // hyphens, so the caller must pass it in that format.
            var fileTargets = packageTarget.Files.Where(f => f.FolderId.ToString() == folderId);
            if ((fileTargets == null) || !fileTargets.Any())
            {
                return;
            }

            FileShareStatus result = packageTarget.IsMine ? FileShareStatus.SendingCanceled : FileShareStatus.ReceivingCanceled;

            foreach (var fileTarget in fileTargets)
            {
                fileTarget.FileTransferStatus = result;
            }

            if (packageTarget.Files.All(f => f.FileTransferStatus.IsFailed()))
            {
                packageTarget.FileTransferStatus = result;
            }

            LogManager.Instance.Write($"status set to {result} - folder Status : {fileTargets.FirstOrDefault().FileTransferStatus}, package Status : {packageTarget.FileTransferStatus}", "CancelFolderOfPackage");

            CheckAllPackageFilesFinished(packageTarget);
            await UpdateFinishedFileDataInDatabase(packageTarget);
        }
        #endregion


        // Check
        #region [Check]
        public async Task<bool> NotificationExist(NotificationData noti)
        {
            var result = false;
            var parentData = await GetNotificationDataList();

            if (parentData == null)
            {
                return result;
            }

            // Candidate records share Group, Tag and PackageName with the incoming record. Each of
            // the three checks below works on this filtered set.
            var filteredParentData = parentData.Where(n => IsSameNotificationGroup(n, noti));
            // An exact match needs the same Title, Content and Ticks.
            var existingData = filteredParentData.FirstOrDefault(n => IsSameNotification(n, noti));

            if (existingData != null)
            {
                return true;
            }

            // mirrored noti will deliver later than new incoming noti
            var existingLatestData = filteredParentData.LastOrDefault(n => !n.IsMine);
            // Example: if the last stored record not created here has Ticks 500 and the incoming
            // one has 400, the incoming record is reported as existing. LastOrDefault follows the
            // list order as loaded from the database.
            if ((existingLatestData != null) && (existingLatestData.Ticks > noti.Ticks))
            {
                return true;
            }

            // For the account package constant, a record in the same group with the same title and
            // content counts as existing regardless of its Ticks.
            if (noti.PackageName == QuavilorAccountPackageName && parentData.FirstOrDefault(n => IsSameNotificationGroup(n, noti) && IsSameTitleAndContent(n, noti)) != null)
            {
                return true;
            }

            return result;
        }

        private bool IsSameNotificationGroup(NotificationData source, NotificationData target)
        {
            return source.Group == target.Group && source.Tag == target.Tag && source.PackageName == target.PackageName;
        }

        private bool IsSameNotification(NotificationData source, NotificationData target)
        {
            return IsSameTitleAndContent(source, target) && (source.Ticks == target.Ticks);
        }

        private bool IsSameTitleAndContent(NotificationData source, NotificationData target)
        {
            return source.Content == target.Content && source.Title == target.Title;
        }

        internal async Task CheckFilesExist()
        {
            await CheckFilesExistInNotifications();
        }

        private async Task CheckFilesExistInNotifications()
        {
            var notificationDataList = await GetNotificationDataList();

            if (notificationDataList != null)
            {
                // Each file record is checked in turn. CheckFileExistInNotification writes only
                // the records whose deleted flag changed.
                var fileDataList = notificationDataList.Where(n => n.NotiCategory == NotificationCategory.File);

                foreach (var file in fileDataList)
                {
                    await CheckFileExistInNotification(file);
                }
            }
        }

        public async Task CheckPackageFilesExist(string packageId)
        {
            var notificationDataList = await GetNotificationDataList();

            if (notificationDataList == null)
            {
                return;
            }

            // The package is looked up in the cached table rather than the waiting list, so this
            // works for finished transfers as well.
            var packageTarget = notificationDataList.FirstOrDefault(n => n.ShareID == packageId);
            if (packageTarget == null || packageTarget.Files == null)
            {
                LogManager.Instance.Write("No data about " + packageId, "CheckPackageFilesExist");
                return;
            }

            bool isRemoveChanged = false;
            foreach (var fileTarget in packageTarget.Files)
            {
                bool result = await IsFileRemoveChanged(fileTarget, packageTarget);
                // The flag stays true once any file has changed, so one write at the end covers
                // every file.
                isRemoveChanged = result ? result : isRemoveChanged;
            }

            if (isRemoveChanged)
            {
                // This write raises no update event.
                await SQLiteAsyncManager.UpdateWithChildren(packageTarget, DatabaseFilePath, false);
            }
        }

        private async Task<bool> IsFileRemoveChanged(FileData target, NotificationData packageTarget = null)
        {
            if (target == null)
            {
                return false;
            }

            // When no package is given, the file's ParentData is used. A file with neither is
            // reported as unchanged.
            if (packageTarget == null)
            {
                packageTarget = target.ParentData;
            }

            if (packageTarget == null)
            {
                return false;
            }

            // The old flag is kept so the method can report a change at the end, and so a missing
            // file is logged only when it first goes missing.
            var isRemovedFile = target.IsRemovedFile;

            // On the sending side, FilePath is used as it stands: it is tested first as a folder
            // and then as a file.
            if (packageTarget.IsMine == true)
            {
                if (FileManager.IsFolderExist(target.FilePath))
                {
                    target.IsRemovedFile = false;
                }
                else
                {
                    if (FileManager.IsFileExist(target.FilePath))
                    {
                        target.IsRemovedFile = false;
                    }
                    else
                    {
                        target.IsRemovedFile = true;
                        if (isRemovedFile != target.IsRemovedFile)
                        {
                            LogManager.Instance.WriteFilePath("can't find a file - fullPath :", target.FilePath, "", "IsFileRemoveChanged");
                        }
                    }
                }
            }
            else
            {
                string fullPath;

                // On the receiving side, FilePath is resolved against ReceivedFolderPath, or
                // against the flow folder when no received folder was stored. Path.Combine returns
                // FilePath unchanged when it is already rooted.
                if (!string.IsNullOrEmpty(target.ReceivedFolderPath))
                {
                    fullPath = Path.Combine(target.ReceivedFolderPath, target.FilePath);
                }
                else
                {
                    fullPath = Path.Combine(await FlowFolders.GetFlowFolderPath(), target.FilePath);
                }

                if (FileManager.IsFolderExist(fullPath))
                {
                    target.IsRemovedFile = false;
                }
                else
                {
                    // Incoming OneDrive Folders were saved with Complete Path
                    if (!string.IsNullOrEmpty(target.ReceivedFolderPath))
                    {
                        // When the folder test fails and a received folder is known, the file is
                        // looked up under that folder by RelativeFilePath instead of FilePath.
                        var fullPathIgnoringOneDriveDirName = Path.Combine(target.ReceivedFolderPath, target.RelativeFilePath);
                        if (FileManager.IsFileExist(fullPathIgnoringOneDriveDirName))
                        {
                            target.IsRemovedFile = false;
                        }
                        else
                        {
                            target.IsRemovedFile = true;
                            if (isRemovedFile != target.IsRemovedFile)
                            {
                                LogManager.Instance.WriteFilePath("can't find a file - fullPath :", fullPathIgnoringOneDriveDirName, "", "IsFileRemoveChanged");
                            }
                        }
                    }
                    else
                    {
                        // This is the same path as fullPath in this branch, now tested as a file
                        // instead of a folder.
                        var fullPath2 = Path.Combine(await FlowFolders.GetFlowFolderPath(), target.FilePath);
                        if (FileManager.IsFileExist(fullPath2))
                        {
                            target.IsRemovedFile = false;
                        }
                        else
                        {
                            target.IsRemovedFile = true;
                            if (isRemovedFile != target.IsRemovedFile)
                            {
                                LogManager.Instance.Write("can't find a file - fullPath : " + fullPath2, "IsFileRemoveChanged");
                            }
                        }
                    }
                }
            }

            // Returns true only when the flag changed, for example from false to true because the
            // file is now missing. Callers use this to decide whether to write.
            return isRemovedFile == target.IsRemovedFile ? false : true;
        }

        internal async Task<bool> CheckFileExist(string content)
        {
            var notificationDataList = await GetNotificationDataList();

            if (notificationDataList == null)
            {
                return false;
            }

            // The argument is matched first against NotificationData.Content and then against
            // FileData.FilePath. The first match decides the result.
            var dataTarget = notificationDataList.Where(x => x.Content == content).FirstOrDefault();

            if (dataTarget != null)
            {
                return await CheckFileExistInNotification(dataTarget);
            }

            var fileDataList = await GetFileDataList();

            if (fileDataList == null)
            {
                return false;
            }

            var fileTarget = fileDataList.Where(x => x.FilePath == content).FirstOrDefault();

            if (fileTarget != null)
            {
                return await CheckFileExistInFileList(fileTarget);
            }

            LogManager.Instance.WriteFilePath("can't find a file in NotificationData & FileData DB - content :", content, "", "CheckFileExist");
            return false;
        }

        private async Task<bool> CheckFileExistInFileList(FileData target)
        {
            if (target == null)
            {
                LogManager.Instance.Write("target is null", "CheckFileExistInFileList");
                return false;
            }

            // Only a changed flag is written, without an event. The return value reports whether
            // the file is present either way.
            if (await IsFileRemoveChanged(target))
            {
                await SQLiteAsyncManager.UpdateWithChildren(target, DatabaseFilePath, false);
            }

            return !target.IsRemovedFile;
        }

        private async Task<bool> CheckFileExistInNotification(NotificationData target)
        {
            // Follows the same path logic as IsFileRemoveChanged, but tests Content and sets
            // IsFileDeleted on the notification record itself.
            var fileDeleted = target.IsFileDeleted;

            if (target.IsMine == true)
            {
                if (FileManager.IsFolderExist(target.Content))
                {
                    target.IsFileDeleted = false;
                }
                else
                {
                    if (FileManager.IsFileExist(target.Content))
                    {
                        target.IsFileDeleted = false;
                    }
                    else
                    {
                        target.IsFileDeleted = true;
                    }
                }
            }
            else
            {
                string fullPath;

                if (!string.IsNullOrEmpty(target.ReceivedFolderPath))
                {
                    fullPath = Path.Combine(target.ReceivedFolderPath, target.Content);
                }
                else
                {
                    fullPath = Path.Combine(await FlowFolders.GetFlowFolderPath(), target.Content);
                }

                if (FileManager.IsFolderExist(fullPath))
                {
                    target.IsFileDeleted = false;
                }
                else
                {
                    // Incoming OneDrive Folders were saved with Complete Path
                    if (!string.IsNullOrEmpty(target.ReceivedFolderPath))
                    {
                        var fullPathIgnoringOneDriveDirName = Path.Combine(target.ReceivedFolderPath, target.RelativeFilePath);
                        if (FileManager.IsFileExist(fullPathIgnoringOneDriveDirName))
                        {
                            target.IsFileDeleted = false;
                        }
                        else
                        {
                            LogManager.Instance.WriteFilePath("can't find a file - fullPath :", fullPathIgnoringOneDriveDirName, "", "CheckFileExistInNotification");
                            target.IsFileDeleted = true;
                        }
                    }
                    else
                    {
                        var fullPath2 = Path.Combine(await FlowFolders.GetFlowFolderPath(), target.Content);
                        if (FileManager.IsFileExist(fullPath2))
                        {
                            target.IsFileDeleted = false;
                        }
                        else
                        {
                            LogManager.Instance.WriteFilePath("can't find a file - fullPath :", fullPath2, "", "CheckFileExistInNotification");
                            target.IsFileDeleted = true;
                        }
                    }
                }
            }

            // Only a change of IsFileDeleted is written, and no update event is raised.
            if (fileDeleted != target.IsFileDeleted)
            {
                await SQLiteAsyncManager.UpdateWithChildren(target, DatabaseFilePath, false);
            }

            return !target.IsFileDeleted;
        }

        private void CheckAllPackageFilesFinished(NotificationData packageTarget)
        {
            // Callers check Files for null before calling. With an empty Files list, both All
            // checks are true, so the package is marked Sent or Received.
            var result = packageTarget.Files.All(f => f.FileTransferStatus.IsFinished());

            // While any file is still unfinished, the package status is left as it is.
            if (!result)
            {
                return;
            }

            result = packageTarget.Files.All(f => f.FileTransferStatus.IsSucceed());

            if (result)
            {
                packageTarget.FileTransferStatus = packageTarget.IsMine ? FileShareStatus.Sent : FileShareStatus.Received;
                return;
            }

            // If every file has finished but at least one did not succeed, the package counts as
            // canceled in its direction.
            packageTarget.FileTransferStatus = packageTarget.IsMine ? FileShareStatus.SendingCanceled : FileShareStatus.ReceivingCanceled;
        }
        #endregion

        // Get
        #region [Get]
        public async Task<bool> IsFileSharingInProgress()
        {
            var notificationDataList = await GetNotificationDataList();

            if (notificationDataList != null)
            {
                // Returns true as soon as any file record's status counts as in progress.
                var fileDataList = notificationDataList.Where(n => n.NotiCategory == NotificationCategory.File && n.FileTransferStatus.IsInProgress());

                if (fileDataList == null)
                {
                    return false;
                }

                if (fileDataList.Count() == 0)
                {
                    return false;
                }

                return true;
            }

            return false;
        }

        public bool IsMultiTransferFailed(Guid packageId, bool isSending)
        {
            if (packageId == Guid.Empty)
            {
                return false;
            }

            // Only the waiting list is checked, so a package that is no longer waiting returns
            // false.
            var packageTarget = GetNotificationDataFromWaitingList(packageId.ToString());
            if (packageTarget == null)
            {
                return false;
            }

            if (!isSending)
            {
                // Only the two Failed statuses count, compared by equality. A canceled package
                // returns false.
                return packageTarget.FileTransferStatus == FileShareStatus.ReceivingFailed;
            }
            else
            {
                return packageTarget.FileTransferStatus == FileShareStatus.SendingFailed;
            }
        }

        internal async Task<NotificationData> GetNotification(string group, string tag, long ticks)
        {
            var notificationDataList = await GetNotificationDataList();

            if (notificationDataList != null)
            {
                // Group, tag and ticks must all match, and the first matching record is returned.
                var parentData = notificationDataList.Where(n => n.Group == group && n.Tag == tag && n.Ticks == ticks)?.FirstOrDefault();
                if (parentData != null)
                {
                    return parentData;
                }
            }

            return null;
        }

        public async Task<NotificationData> GetNotification(Guid id)
        {
            var notificationDataList = await GetNotificationDataList();

            if (notificationDataList != null)
            {
                var parentData = notificationDataList.FirstOrDefault(n => n.UniqueID == id);
                if (parentData == null)
                {
                    return null;
                }

                LogManager.Instance.Write($"ID : ({parentData.UniqueID})", "GetNotification");
                return parentData;
            }

            return null;
        }

        public async Task<List<NotificationData>> GetNotifications(string groupId)
        {
            var notificationDataList = await GetNotificationDataList();

            if (notificationDataList != null)
            {
                // groupId is Group and Tag joined by an underscore: Group Chat with Tag 42 matches
                // Chat_42. When nothing matches, the method returns null rather than an empty
                // list.
                var parentData = notificationDataList.Where(n => $"{n.Group}_{n.Tag}" == groupId);
                if (parentData == null)
                {
                    return null;
                }

                LogManager.Instance.Write($"Count : ({parentData.Count()})", "GetNotifications");
                return parentData.Count() > 0 ? parentData.ToList() : null;
            }

            return null;
        }

        // use first one in sending stream file, last one in other situation
        public async Task<NotificationData> GetNotificationByShareId(string shareId, bool isLast = true)
        {
            var notificationDataList = await GetNotificationDataList();

            if (notificationDataList != null)
            {
                var parentData = isLast ? notificationDataList.LastOrDefault(n => n.ShareID == shareId) : notificationDataList.FirstOrDefault(n => n.ShareID == shareId);
                if (parentData == null)
                {
                    return null;
                }

                LogManager.Instance.Write($"ID : ({parentData.UniqueID}), ShareID : ({parentData.ShareID})", "GetNotificationByShareId");
                return parentData;
            }

            return null;
        }

        // get first because other case of duplicated share id does not have file data
        public async Task<FileData> GetFileDataByShareId(string shareId)
        {
            var fileDataList = await GetFileDataList();

            if (fileDataList != null)
            {
                var childData = fileDataList.FirstOrDefault(n => n.ShareID == shareId);
                if (childData == null)
                {
                    return null;
                }

                LogManager.Instance.Write($"File Share ID : {childData.ShareID}, status : {childData.FileTransferStatus}", "GetFileDataByShareId");
                return childData;
            }

            return null;
        }

        public async Task<List<FileData>> GetFileDataListByUniqueId(Guid uniqueId)
        {
            var fileDataList = await GetFileDataList();

            if (fileDataList != null)
            {
                // Several FileData rows may share one UniqueId. All of them are returned, or null
                // when none match.
                var childData = fileDataList.Where(n => n.UniqueId == uniqueId);
                if (childData != null && childData.Count() == 0)
                {
                    return null;
                }

                LogManager.Instance.Write($"parent ID : ({childData.FirstOrDefault().NotificationDataId}), File Share Unique ID : ({uniqueId})", "GetFileDataListByUniqueId");
                return childData.ToList();
            }

            return null;
        }

        public async Task<List<FileData>> GetFileDataListByParentShareId(string parentShareId)
        {
            var fileDataList = await GetFileDataList();

            if (fileDataList != null)
            {
                // Siblings in a package are found through GetParentShareId, which
                // AddMultipleFileData sets to the PackageId.
                var childData = fileDataList.Where(n => n.GetParentShareId() == parentShareId);
                if (childData != null && childData.Count() == 0)
                {
                    return null;
                }

                LogManager.Instance.Write($"parent ID : ({parentShareId}), targets count : ({childData.Count()})", "GetFileDataListByParentShareId");
                return childData.ToList();
            }

            return null;
        }
        #endregion


        // Read
        #region [Read]
        internal async Task<NotificationData> GetLastNotification(string group, string tag)
        {
            var notificationDataList = await GetNotificationDataList();

            if (notificationDataList != null)
            {
                // An empty group or tag gives null even when records exist.
                if (string.IsNullOrEmpty(group) || string.IsNullOrEmpty(tag))
                {
                    return null;
                }

                // Returns the last match in cache order, which is the order read from the
                // database.
                return notificationDataList.Where(n => n.Group == group && n.Tag == tag)?.LastOrDefault();
            }

            return null;
        }

        internal async Task<NotificationData> GetLastReceivedNotification(string group, string tag)
        {
            var notificationDataList = await GetNotificationDataList();

            if (notificationDataList != null)
            {
                if (string.IsNullOrEmpty(group) || string.IsNullOrEmpty(tag))
                {
                    return null;
                }

                // Works like GetLastNotification but skips records created on this side.
                return notificationDataList.Where(n => n.Group == group && n.Tag == tag && !n.IsMine)?.LastOrDefault();
            }

            return null;
        }

        // use in file receive
        public async Task<string> GetGroupId(Guid id)
        {
            var notificationDataList = await GetNotificationDataList();

            if (notificationDataList != null)
            {
                // The id is tried first as a ShareID and then as a UniqueID. The result uses the
                // Group_Tag form that GetNotifications and GetNotificationsFromWaitingList expect,
                // and is empty when nothing matches.
                var parentData = notificationDataList.FirstOrDefault(n => n.ShareID == id.ToString()) ??
                             notificationDataList.FirstOrDefault(n => n.UniqueID == id);

                if (parentData == null)
                {
                    return string.Empty;
                }

                var groupId = $"{parentData.Group}_{parentData.Tag}";

                LogManager.Instance.Write("Share ID : (" + parentData.ShareID + "), Group ID : " + groupId, "GetGroupId");
                return groupId;
            }

            return string.Empty;
        }

        // get all child count
        public async Task<int> GetSharingFilesCount()
        {
            var notificationDataList = await GetNotificationDataList();

            if (notificationDataList != null)
            {
                var fileDatas = notificationDataList.Where(n => n.NotiCategory == NotificationCategory.File);

                if (fileDatas == null)
                {
                    return 0;
                }

                int count = 0;

                foreach (var fd in fileDatas)
                {
                    // A package counts its in-progress files only while the package itself is in
                    // progress, and a single-file record counts once. Example: an in-progress
                    // package with two of its three files in progress, plus one in-progress single
                    // file, gives 3.
                    if (fd.IsMultiFileTransfer)
                    {
                        if (fd.FileTransferStatus.IsInProgress() && fd.Files != null)
                        {
                            foreach (var file in fd.Files)
                            {
                                if (file.FileTransferStatus.IsInProgress())
                                {
                                    count++;
                                }
                            }
                        }
                    }
                    else
                    {
                        if (fd.FileTransferStatus.IsInProgress())
                        {
                            count++;
                        }
                    }
                }

                return count;
            }

            return 0;
        }

        // get all child count
        public async Task<int> GetConnectingFilesCount()
        {
            var notificationDataList = await GetNotificationDataList();

            if (notificationDataList != null)
            {
                var fileDatas = notificationDataList.Where(n => n.NotiCategory == NotificationCategory.File);

                if (fileDatas == null)
                {
                    return 0;
                }

                int count = 0;

                foreach (var fd in fileDatas)
                {
                    // Unlike GetSharingFilesCount, this counts Connecting files in a package
                    // whatever the package's own status is.
                    if (fd.IsMultiFileTransfer)
                    {
                        if (fd.Files != null)
                        {
                            foreach (var file in fd.Files)
                            {
                                if (file.FileTransferStatus == FileShareStatus.Connecting)
                                {
                                    count++;
                                }
                            }
                        }
                    }
                    else
                    {
                        if (fd.FileTransferStatus == FileShareStatus.Connecting)
                        {
                            count++;
                        }
                    }
                }

                return count;
            }

            return 0;
        }

        /// <summary>
        /// Returns the waiting entry only once its status is no longer in progress, so null means
        /// the share is either unknown or still running.
        /// </summary>
        public NotificationData GetCompletedWaitingFileShareStatus(string shareId)
        {
            var data = fileWaitingList.FirstOrDefault(w => w.ShareID == shareId);

            if (data == null)
            {
                return null;
            }

            if (data.FileTransferStatus.IsInProgress())
            {
                return null;
            }

            return data;
        }

        public NotificationData GetNotificationDataFromWaitingList(string shareId)
        {
            return fileWaitingList.FirstOrDefault(w => w.ShareID == shareId);
        }

        public FileData GetFileDataFromWaitingList(string packageId, string shareId)
        {
            var packageTarget = GetNotificationDataFromWaitingList(packageId);

            if (packageTarget == null)
            {
                return null;
            }

            if (packageTarget.Files == null)
            {
                return null;
            }

            return packageTarget.Files.FirstOrDefault(w => w.ShareID == shareId);
        }

        /// <summary>
        /// Searches the Files of every waiting package for the share id and returns the first
        /// match, or null.
        /// </summary>
        public FileData GetFileDataFromWaitingList(string shareId)
        {
            FileData fileData = null;

            foreach (var w in fileWaitingList)
            {
                if (w.Files != null)
                {
                    fileData = w.Files.FirstOrDefault(f => f.ShareID == shareId);

                    if (fileData != null)
                    {
                        break;
                    }
                }
            }

            return fileData;
        }

        public List<NotificationData> GetNotificationsFromWaitingList(string groupId)
        {
            if (fileWaitingList == null || !fileWaitingList.Any())
            {
                return null;
            }

            // Uses the same Group_Tag matching as GetNotifications, but over the in-memory waiting
            // list.
            var result = fileWaitingList.Where(n => $"{n.Group}_{n.Tag}" == groupId);

            if (result == null)
            {
                return null;
            }

            LogManager.Instance.Write($"Count : ({result.Count()})", "GetNotificationsFromWaitingList");
            return result.Count() > 0 ? result.ToList() : null;
        }

        public async Task InitializeShareProgressUsingWaitList(List<ShareContentsDataContract> inProgressFileList)
        {
            if (fileWaitingList == null || inProgressFileList == null)
            {
                return;
            }

            if ((!fileWaitingList.Any()) || (!inProgressFileList.Any()))
            {
                return;
            }

            // Reported files are grouped by PackageId. The Guid.Empty group holds single-file
            // shares, and every other group is one package.
            var packageGroup = inProgressFileList.GroupBy(file => file.PackageId);
            foreach (var shareSession in packageGroup)
            {
                var fileList = shareSession.ToList();

                if (fileList.FirstOrDefault().PackageId == Guid.Empty)
                {
                    foreach (var singleFile in fileList)
                    {
                        var transferFile = fileWaitingList.FirstOrDefault(n => n.ShareID == singleFile.ShareId);

                        if (transferFile != null)
                        {
                            // A single file that the report still shows in progress is canceled in
                            // its direction. Other matched files are written with their current
                            // status.
                            if (singleFile.FileStatus.IsInProgress())
                            {
                                transferFile.FileTransferStatus = transferFile.IsMine ? FileShareStatus.SendingCanceled : FileShareStatus.ReceivingCanceled;
                            }

                            // Each matched single file is written with its children and with the
                            // update event raised.
                            await SQLiteAsyncManager.InsertOrReplaceWithChildren(transferFile, DatabaseFilePath, true);
                        }
                    }
                }
                else
                {
                    var packageData = fileWaitingList.FirstOrDefault(n => n.ShareID == fileList.FirstOrDefault().PackageId.ToString());
                    if (packageData != null && packageData.Files != null)
                    {
                        foreach (var data in packageData.Files)
                        {
                            // Finished files are only logged. Unfinished files that are still in
                            // progress become canceled, and other unfinished ones keep their
                            // status.
                            if (data.FileTransferStatus.IsFinished())
                            {
                                LogManager.Instance.Write($" [File] ShareId : {data.ShareID}, Status : {data.FileTransferStatus}, completedSize : {data.CompletedFileSize}", "InitializeShareProgressUsingWaitList");
                            }
                            else
                            {
                                if (data.FileTransferStatus.IsInProgress())
                                {
                                    data.FileTransferStatus = packageData.IsMine ? FileShareStatus.SendingCanceled : FileShareStatus.ReceivingCanceled;
                                }

                                LogManager.Instance.Write($" [File] ShareId : {data.ShareID}, Status : {data.FileTransferStatus}, completedSize : {data.CompletedFileSize}", "InitializeShareProgressUsingWaitList");
                            }
                        }

                        // With the files settled, the package status is recomputed and the package
                        // is written with its children and the event raised.
                        CheckAllPackageFilesFinished(packageData);
                        LogManager.Instance.Write($"[Package] Id : {packageData.ShareID}, Status : {packageData.FileTransferStatus}", "InitializeShareProgressUsingWaitList");
                        await SQLiteAsyncManager.InsertOrReplaceWithChildren(packageData, DatabaseFilePath, true);
                    }
                }
            }
        }
        #endregion


        // Update
        #region [Update]
        public async Task InitializeShareProgress(List<ShareContentsDataContract> inProgressFileList = null)
        {
            // FileData rows are settled first, then notification rows. With a null report, neither
            // step skips any record.
            await InitializeShareProgressFiles(inProgressFileList);
            await InitializeShareProgressNotifications(inProgressFileList);
        }

        private async Task InitializeShareProgressNotifications(List<ShareContentsDataContract> inProgressFileList = null)
        {
            var updateList = new List<NotificationData>();

            var notificationDataList = await GetNotificationDataList();
            if (notificationDataList == null)
            {
                return;
            }

            // When a report is supplied, only file records are candidates. Without a report, every
            // in-progress record of any category is.
            var stateUpdateTargetList = GetInitializeShareProgressNotificationCandidate(notificationDataList, inProgressFileList != null);

            if (stateUpdateTargetList == null)
            {
                return;
            }

            if (!stateUpdateTargetList.Any())
            {
                return;
            }

            foreach (var noti in stateUpdateTargetList)
            {
                if (inProgressFileList != null)
                {
                    if (noti.IsMultiFileTransfer)
                    {
                        // A package is skipped when the last report entry for its PackageId
                        // succeeded. A single file is skipped when the first entry with its
                        // ShareId succeeded.
                        var packageFile = inProgressFileList.LastOrDefault(x => x.PackageId.ToString() == noti.ShareID);
                        if ((packageFile != null) && (packageFile.FileStatus.IsSucceed()))
                        {
                            continue;
                        }
                    }
                    else
                    {
                        var singleFile = inProgressFileList.FirstOrDefault(x => x.ShareId == noti.ShareID);
                        if ((singleFile != null) && (singleFile.FileStatus.IsSucceed()))
                        {
                            continue;
                        }
                    }
                }

                // received last file but still has in progress state
                if (!noti.IsMine)
                {
                    // FileSize and CompletedFileSize are compared as stored strings, so "1024"
                    // matches "1024". Such a record becomes Received and is not marked failed
                    // below.
                    if (noti.FileSize == noti.CompletedFileSize)
                    {
                        noti.FileTransferStatus = FileShareStatus.Received;
                        updateList.Add(noti);
                        continue;
                    }

                    // Otherwise, any zero-byte leftover from the partial receive is removed before
                    // the status is failed.
                    await RemoveReceivedZeroByteFile(noti.ReceivedFolderPath, noti.RelativeFilePath, noti.Content, noti.CompletedFileSize);
                }

                // 9.4 Check Available State
                if (noti.FileTransferStatus == FileShareStatus.Connecting)
                {
                    // Each interrupted state maps to its Failed counterpart. Statuses other than
                    // these three are left as they are and are not added to the update list.
                    noti.FileTransferStatus = FileShareStatus.ConnectingFailed;
                    updateList.Add(noti);
                }
                else if (noti.FileTransferStatus == FileShareStatus.Sending)
                {
                    noti.FileTransferStatus = FileShareStatus.SendingFailed;
                    updateList.Add(noti);
                }
                else if (noti.FileTransferStatus == FileShareStatus.Receiving)
                {
                    noti.FileTransferStatus = FileShareStatus.ReceivingFailed;
                    updateList.Add(noti);
                }
            }

            if (updateList.Count() > 0)
            {
                LogManager.Instance.Write($"File(NotificationData) Transfer Status Initialized - updateList count : {updateList.Count}", "InitializeShareProgressNotifications");

                // A single record goes through UpdateWithChildren and several go through the batch
                // call. Both raise the update event.
                if (updateList.Count() == 1)
                {
                    await SQLiteAsyncManager.UpdateWithChildren(updateList.FirstOrDefault(), DatabaseFilePath, true);
                }
                else
                {
                    await SQLiteAsyncManager.UpdateAllWithChildren(updateList, DatabaseFilePath, true);
                }
            }
        }

        private IEnumerable<NotificationData> GetInitializeShareProgressNotificationCandidate(List<NotificationData> notifications, bool onlyFile)
        {
            if (onlyFile)
            {
                return notifications.Where(file => (file.NotiCategory == NotificationCategory.File) && (file.FileTransferStatus.IsInProgress()));
            }

            return notifications.Where(file => file.FileTransferStatus.IsInProgress());
        }

        private async Task InitializeShareProgressFiles(List<ShareContentsDataContract> inProgressFileList = null)
        {
            LogManager.Instance.Write("(+)", "InitializeShareProgressFiles");
            var updateList = new List<FileData>();

            var fileDataList = await GetFileDataList();
            if (fileDataList == null)
            {
                LogManager.Instance.Write("parentData.Files is null", "InitializeShareProgressFiles");
                return;
            }

            foreach (var file in fileDataList)
            {
                if (inProgressFileList != null)
                {
                    // Files that the report shows as Sent or Received are left alone.
                    var singleFile = inProgressFileList.FirstOrDefault(x => x.ShareId == file.ShareID);
                    if ((singleFile != null) && (singleFile.FileStatus == FileShareStatus.Sent || singleFile.FileStatus == FileShareStatus.Received))
                    {
                        continue;
                    }
                }

                var notificationData = file.ParentData;

                // received last file but still has in progress state
                if (notificationData?.IsMine == false)
                {
                    // A received file whose size is fully completed but is not yet marked Received
                    // is fixed here. The status check stops files that are already Received from
                    // being written again.
                    if (file.FileSize == file.CompletedFileSize && file.FileTransferStatus != FileShareStatus.Received)
                    {
                        file.FileTransferStatus = FileShareStatus.Received;
                        updateList.Add(file);
                        continue;
                    }

                    // Path.GetFileName keeps only the name, so the flow-folder fallback looks for
                    // the file at the top level of that folder.
                    await RemoveReceivedZeroByteFile(file.ReceivedFolderPath, file.RelativeFilePath, Path.GetFileName(file.FilePath), file.CompletedFileSize);
                }

                // 9.4 Check Available State
                if (file.FileTransferStatus == FileShareStatus.Connecting)
                {
                    file.FileTransferStatus = FileShareStatus.ConnectingFailed;
                    updateList.Add(file);
                }
                else if (file.FileTransferStatus == FileShareStatus.Sending)
                {
                    file.FileTransferStatus = FileShareStatus.SendingFailed;
                    updateList.Add(file);
                }
                else if (file.FileTransferStatus == FileShareStatus.Receiving)
                {
                    file.FileTransferStatus = FileShareStatus.ReceivingFailed;
                    updateList.Add(file);
                }
            }

            LogManager.Instance.Write($"File(FileData) Transfer Status Initialized - update count : {updateList.Count}", "InitializeShareProgressFiles");
            if (updateList.Count() == 1)
            {
                await SQLiteAsyncManager.UpdateWithChildren(updateList.FirstOrDefault(), DatabaseFilePath, true);
            }
            else
            {
                await SQLiteAsyncManager.UpdateAllWithChildren(updateList, DatabaseFilePath, true);
            }
        }

        private async Task RemoveReceivedZeroByteFile(string receivedFolderPath, string relativeFilePath, string fileName, string completedFileSize)
        {
            // Goes on only when the completed size is null or "0". A value such as "1024" returns
            // at once.
            if (completedFileSize != null)
            {
                if (completedFileSize != "0")
                {
                    return;
                }
            }

            try
            {
                // With a received folder, the relative path locates the file. Otherwise, the bare
                // file name under the flow folder is used.
                if (!string.IsNullOrEmpty(receivedFolderPath))
                {
                    FileManager.RemoveZeroByteFile(Path.Combine(receivedFolderPath, relativeFilePath));
                }
                else
                {
                    FileManager.RemoveZeroByteFile(Path.Combine(await FlowFolders.GetFlowFolderPath(), fileName));
                }
            }
            catch (Exception e)
            {
                // Removal failures are logged and swallowed, so status initialization continues.
                LogManager.Instance.Write("File Remove Failed. Exception : " + e.Message, "RemoveReceivedZeroByteFile");
            }
        }

        public async Task MarkMessageThreadAsRead(string group, string tag, bool needEvent)
        {
            var notificationDataList = await GetNotificationDataList();

            if (notificationDataList != null)
            {
                var parentDatas = notificationDataList.Where(n => n.Group == group && n.Tag == tag);

                foreach (var data in parentDatas)
                {
                    // Only records not yet read are changed, with one Update call per record.
                    if (!data.IsRead)
                    {
                        data.IsRead = true;
                        await SQLiteAsyncManager.Update(data, DatabaseFilePath, needEvent);
                    }
                }
            }
        }

        public async Task MarkMessageThreadAsReplyFailed(string tag, long oldTicks, bool isFailed, long newTicks = 0)
        {
            var notificationDataList = await GetNotificationDataList();

            if (notificationDataList != null)
            {
                // The record is matched by Tag and old Ticks only, not by Group.
                var data = notificationDataList.Where(n => n.Tag == tag && n.Ticks == oldTicks)?.FirstOrDefault();

                if (data != null)
                {
                    data.IsReplyFailed = isFailed;

                    // A newTicks of 0 keeps the old Ticks. Any other value moves the record to the
                    // new time.
                    if (newTicks != 0)
                    {
                        data.Ticks = newTicks;
                    }

                    await SQLiteAsyncManager.Update(data, DatabaseFilePath, true);
                    return;
                }
            }
        }

        public async Task MarkMessageThreadAsDeleted(string group, string tag)
        {
            var notificationDataList = await GetNotificationDataList();

            if (notificationDataList != null)
            {
                // If both values are empty, every record is marked; if both are set, one thread is
                // marked. Records are flagged through IsDeleted and stay in the table.
                if (string.IsNullOrEmpty(group) && string.IsNullOrEmpty(tag))
                {
                    foreach (var data in notificationDataList)
                    {
                        if (!data.IsDeleted)
                        {
                            data.IsDeleted = true;
                            await SQLiteAsyncManager.Update(data, DatabaseFilePath, true);
                        }
                    }
                    return;
                }

                if (!string.IsNullOrEmpty(group) && !string.IsNullOrEmpty(tag))
                {
                    var parentDatas = notificationDataList.Where(n => n.Group == group && n.Tag == tag);

                    foreach (var data in parentDatas)
                    {
                        if (!data.IsDeleted)
                        {
                            data.IsDeleted = true;
                            await SQLiteAsyncManager.Update(data, DatabaseFilePath, true);
                        }
                    }
                    return;
                }

                // A tag given without a group changes nothing.
                if (string.IsNullOrEmpty(group))
                {
                    return;
                }

                // The literal group name "All Notifications" marks every record outside the
                // shared-contents group. Any other name marks that group's records whatever their
                // Tag.
                if (group == "All Notifications")
                {
                    var parentDatas = notificationDataList.Where(n => n.Group != NotificationData.SharedContentsGroupName);

                    foreach (var data in parentDatas)
                    {
                        if (!data.IsDeleted)
                        {
                            data.IsDeleted = true;
                            await SQLiteAsyncManager.Update(data, DatabaseFilePath, true);
                        }
                    }
                }
                else
                {
                    var parentDatas = notificationDataList.Where(n => n.Group == group);

                    foreach (var data in parentDatas)
                    {
                        if (!data.IsDeleted)
                        {
                            data.IsDeleted = true;
                            await SQLiteAsyncManager.Update(data, DatabaseFilePath, true);
                        }
                    }
                }
            }
        }

        public async Task MarkMessageThreadAsRemovedFromPhone(string group, string tag, bool needEvent)
        {
            var notificationDataList = await GetNotificationDataList();

            if (notificationDataList != null)
            {
                // If both values are empty, every record is marked. Otherwise, only records with
                // exactly this Group and Tag are marked.
                if (string.IsNullOrEmpty(group) && string.IsNullOrEmpty(tag))
                {
                    foreach (var data in notificationDataList)
                    {
                        if (!data.IsRemovedFromPhone)
                        {
                            data.IsRemovedFromPhone = true;
                            await SQLiteAsyncManager.Update(data, DatabaseFilePath, needEvent);
                        }
                    }
                    return;
                }

                var parentDatas = notificationDataList.Where(n => n.Group == group && n.Tag == tag);

                foreach (var data in parentDatas)
                {
                    if (!data.IsRemovedFromPhone)
                    {
                        data.IsRemovedFromPhone = true;
                        await SQLiteAsyncManager.Update(data, DatabaseFilePath, needEvent);
                    }
                }
            }
        }

        private async Task DeleteDuplicatedData(NotificationData data)
        {
            // For records that are neither chat nor file, each group and tag keeps only the newest
            // notification. Every stored record with the same Group and Tag is deleted, with the
            // event raised, before the new one is inserted.
            if ((data.IsChat == false) && (data.NotiCategory != NotificationCategory.File))
            {
                var notificationDataList = await GetNotificationDataList();

                var previousNotifications = notificationDataList.Where(x => x.Group == data.Group && x.Tag == data.Tag);

                if (previousNotifications == null)
                {
                    return;
                }

                var result = await SQLiteAsyncManager.Delete(previousNotifications.ToList(), DatabaseFilePath, true);
                LogManager.Instance.Write($"Delete previous messages({result})", "DeleteDuplicatedData");
                return;
            }

            // Chat and file records created on this side skip the rest of the sweep.
            if (data.IsMine == true)
            {
                return;
            }

            if (data.NotiCategory == NotificationCategory.File)
            {
                // A received file record whose ShareID is already stored replaces the earliest
                // such record, and its children are deleted along with it.
                var target = await GetNotificationByShareId(data.ShareID, false);
                if (target != null)
                {
                    LogManager.Instance.Write($"Same NotificationData exist and removed - ID : ({target.UniqueID}, ShareID : {target.ShareID})", "DeleteDuplicatedData");
                    await DeleteMessage(target.UniqueID, true);
                    return;
                }
                // The legacy resend cleanup on FileData rows runs only when no record already has
                // this ShareID.
                await DeleteDuplicatedFileData(data);
            }
        }

        private async Task DeleteDuplicatedFileData(NotificationData data)
        {
            // Loads the FileData cache, which the legacy helpers read through the field instead of
            // calling GetFileDataList.
            await GetFileDataList();

            LogManager.Instance.Write($"File Data - data.Files?.Count : {data.Files?.Count}", "DeleteDuplicatedFileData");
            var currentFiles = data.Files;
            // A null or empty Files list means a single-file share. Files with children go to the
            // folder cleanup.
            if (currentFiles == null)
            {
                await DeleteLegacyResendSingleFileData(data);
                return;
            }

            if (currentFiles.Count == 0)
            {
                await DeleteLegacyResendSingleFileData(data);
                return;
            }

            await DeleteLegacyResendFolderData(data);
        }

        private async Task DeleteLegacyResendSingleFileData(NotificationData data)
        {
            LogManager.Instance.Write("(+)", "DeleteLegacyResendSingleFileData");

            if (data == null)
            {
                return;
            }

            // Looks for an existing FileData child with the incoming record's ShareID, that is, a
            // file that was earlier part of a package.
            var targetFile = fileDataList.FirstOrDefault(f => f.ShareID == data.ShareID);

            if (targetFile == null)
            {
                return;
            }

            if (string.IsNullOrEmpty(targetFile.GetParentShareId()))
            {
                return;
            }

            var targetFiles = fileDataList.Where(f => f.GetParentShareId() == targetFile.GetParentShareId());

            if (targetFiles == null)
            {
                return;
            }

            // A package that holds only this one file is left alone.
            if (targetFiles.Count() <= 1)
            {
                return;
            }

            // Example: package P holds A, B and C, and B arrives again as a single file. The
            // remaining list is A and C, P is rebuilt from A, and B's FileData row is deleted by
            // its UniqueId.
            var remainedFiles = new List<FileData>();
            remainedFiles.AddRange(targetFiles);
            remainedFiles.RemoveAll(f => f.ShareID == data.ShareID);

            if (remainedFiles.Count > 0)
            {
                await UpdateFirstMultipleFileNotificationData(remainedFiles);
            }

            LogManager.Instance.Write("Legacy Resend (Multi File -> Single File) - remove shareId : (" + targetFile.ShareID, "DeleteLegacyResendSingleFileData");

            await DeleteFileDataByUniqueId(targetFile.UniqueId);
        }

        private async Task DeleteLegacyResendFolderData(NotificationData data)
        {
            LogManager.Instance.Write("(+)", "DeleteLegacyResendFolderData");

            if (data == null)
            {
                return;
            }

            var dataFiles = data.Files;

            if (dataFiles == null)
            {
                return;
            }

            if (dataFiles.Count() == 0)
            {
                return;
            }

            // The cleanup applies only when every incoming file belongs to one folder whose id is
            // not empty.
            var folderIds = dataFiles.Select(f => f.FolderId).Distinct();

            LogManager.Instance.Write($"folderIds Count : {folderIds.Count()}, first folderId : {folderIds.FirstOrDefault()}", "DeleteLegacyResendFolderData");
            if (folderIds.Count() > 1 || folderIds.FirstOrDefault() == Guid.Empty)
            {
                LogManager.Instance.Write("This is not Single Folder Resend", "DeleteLegacyResendFolderData");
                return;
            }

            // These are existing rows of the same folder, held under an earlier package.
            var removeFileList = fileDataList.Where(f => f.FolderId == dataFiles.FirstOrDefault().FolderId);

            if (removeFileList?.Count() == 0)
            {
                LogManager.Instance.Write("removeFileList?.Count() is 0", "DeleteLegacyResendFolderData");
                return;
            }

            var samePackageFolderFileList = fileDataList.Where(f => f.GetParentShareId() == removeFileList.FirstOrDefault().GetParentShareId());

            // If the earlier package holds exactly as many files as the incoming folder, it is
            // taken to be the same share, which DeleteDuplicatedData has already handled by
            // ShareID.
            if (samePackageFolderFileList?.Count() == dataFiles.Count)
            {
                LogManager.Instance.Write("The NotificationData should have already been removed by shareID.", "DeleteLegacyResendFolderData");
                return;
            }
            LogManager.Instance.Write($"Legacy Resend (Multi File -> Folder) - remove file count : {dataFiles.Count}, package count : {removeFileList.Count()}, Folder ID : {folderIds.FirstOrDefault()}", "DeleteLegacyResendFolderData");

            // Package files outside the folder remain, and the first of them becomes the package's
            // new lead file.
            var remainedFiles = new List<FileData>();
            remainedFiles.AddRange(samePackageFolderFileList);
            remainedFiles.RemoveAll(f => f.FolderId == dataFiles.FirstOrDefault().FolderId);

            if (remainedFiles.Count > 0)
            {
                await UpdateFirstMultipleFileNotificationData(remainedFiles);
            }

            // Only earlier rows whose ShareID matches an incoming file are deleted, each with an
            // event.
            foreach (var file in dataFiles)
            {
                var fileData = samePackageFolderFileList.FirstOrDefault(f => f.ShareID == file.ShareID);

                if (fileData != null)
                {
                    await DeleteFileData(fileData);
                }
            }
        }

        private async Task UpdateFirstMultipleFileNotificationData(List<FileData> remainedFileDataList)
        {
            LogManager.Instance.Write("(+)", "UpdateFirstMultipleFileNotificationData");

            if (remainedFileDataList == null)
            {
                return;
            }

            var newFirstFileData = remainedFileDataList.FirstOrDefault();

            if (newFirstFileData == null)
            {
                return;
            }

            var parentShareId = newFirstFileData.GetParentShareId();

            if (string.IsNullOrEmpty(parentShareId))
            {
                return;
            }

            // The package is the latest record whose ShareID equals the parent share id.
            var notificationData = await GetNotificationByShareId(parentShareId);

            if (notificationData == null)
            {
                return;
            }

            if (notificationData.Files == null)
            {
                return;
            }

            notificationData.FileToken = newFirstFileData.FileToken;

            notificationData.RelativeFilePath = newFirstFileData.RelativeFilePath;
            notificationData.FileSize = newFirstFileData.FileSize;
            notificationData.ReceivedFolderPath = newFirstFileData.ReceivedFolderPath;

            // Content becomes the first segment of the relative path, or FilePath when the
            // relative path is empty. Example: docs\a.txt gives docs, and a.txt gives a.txt.
            var firstRelativePath = notificationData.RelativeFilePath != null ? notificationData.RelativeFilePath.Split('\\').FirstOrDefault() : string.Empty;
            var newContent = string.IsNullOrEmpty(firstRelativePath) ? newFirstFileData.FilePath : firstRelativePath;
            notificationData.Content = newContent;
            notificationData.CompletedFileSize = newFirstFileData.CompletedFileSize;

            // A single remaining file outside any folder turns the package into a single-file
            // record that takes the file's ShareID and status.
            if (remainedFileDataList.Count() == 1 && newFirstFileData.FolderId == Guid.Empty)
            {
                notificationData.IsMultiFileTransfer = false;
                notificationData.IsFolderTransfer = false;
                notificationData.ShareID = newFirstFileData.ShareID;
                notificationData.FileTransferStatus = newFirstFileData.FileTransferStatus;
            }
            else
            {
                // Otherwise, the package becomes Received only when every remaining file is
                // Received. Any other mix keeps the current status.
                if (remainedFileDataList.All(f => f.FileTransferStatus == FileShareStatus.Received))
                {
                    notificationData.FileTransferStatus = FileShareStatus.Received;
                }
            }

            await SQLiteAsyncManager.UpdateWithChildren(notificationData, DatabaseFilePath, true);
        }

        private void RemoveDataInFileWaitingList(NotificationData data)
        {
            var target = fileWaitingList.FirstOrDefault(w => w.ShareID == data.ShareID);
            if (target != null)
            {
                fileWaitingList.Remove(target);
            }
        }

        internal async Task DeleteMessage(Guid id, bool needEvent)
        {
            var parentDatas = await GetNotificationDataList();

            if (parentDatas != null)
            {
                var target = parentDatas.FirstOrDefault(n => n.UniqueID == id);

                if (target == null)
                {
                    return;
                }

                // Children are deleted first without an event, then the parent with needEvent, so
                // listeners are told only about the parent.
                if (target.Files != null)
                {
                    // Child rows are matched by NotificationDataId against the parent's UniqueID.
                    var childDatas = (await GetFileDataList())?.Where(f => f.NotificationDataId == id);

                    if (childDatas != null)
                    {
                        if (childDatas.Count() > 0)
                        {
                            LogManager.Instance.Write($"FileData Count : ({childDatas.Count()})", "DeleteMessage");
                            await SQLiteAsyncManager.Delete(childDatas.ToList(), DatabaseFilePath, false);
                        }
                    }
                }

                await SQLiteAsyncManager.Delete(target, DatabaseFilePath, needEvent);
            }
        }

        internal async Task DeleteMessages(List<Guid> ids, bool needEvent)
        {
            var parentDatas = await GetNotificationDataList();

            if (parentDatas != null)
            {
                // Records are chosen by joining on UniqueID, so ids that have no record are
                // ignored.
                var targets = parentDatas.Join(ids, n => n.UniqueID, g => g, (n, g) => n);

                if (!targets.Any())
                {
                    return;
                }

                LogManager.Instance.Write($"NotificationData Count : {targets.Count()}", "DeleteMessages");

                // Children of all chosen parents are deleted in one batch without an event.
                var childDatas = (await GetFileDataList())?.Join(ids, f => f.NotificationDataId, g => g, (f, g) => f);

                if (childDatas != null)
                {
                    if (childDatas.Count() > 0)
                    {
                        LogManager.Instance.Write($"FileData Count : {childDatas.Count()}", "DeleteMessages");
                        await SQLiteAsyncManager.Delete(childDatas.ToList(), DatabaseFilePath, false);
                    }
                }

                await SQLiteAsyncManager.Delete(targets.ToList(), DatabaseFilePath, needEvent);
            }
        }

        internal async Task DeleteMessage(string group, string tag)
        {
            var parentDatas = await GetNotificationDataList();

            if (parentDatas != null)
            {
                // A null tag deletes the whole group, children first. Any other tag, even an empty
                // one, deletes only the first record that matches both group and tag.
                if (tag == null)
                {
                    var targets = parentDatas.Where(n => n.Group == group);

                    if (targets == null)
                    {
                        return;
                    }

                    if (!targets.Any())
                    {
                        return;
                    }

                    LogManager.Instance.Write($"NotificationData Count : {targets.Count()}", "DeleteMessage");

                    var childDatas = (await GetFileDataList())?.Join(targets, f => f.NotificationDataId, n => n.UniqueID, (f, n) => f);

                    if (childDatas != null)
                    {
                        if (childDatas.Count() > 0)
                        {
                            LogManager.Instance.Write($"FileData Count : {childDatas.Count()}", "DeleteMessage");
                            await SQLiteAsyncManager.Delete(childDatas.ToList(), DatabaseFilePath, false);
                        }
                    }

                    await SQLiteAsyncManager.Delete(targets.ToList(), DatabaseFilePath, true);
                }
                else
                {
                    var target = parentDatas.FirstOrDefault(n => n.Group == group && n.Tag == tag);

                    if (target == null)
                    {
                        return;
                    }

                    await SQLiteAsyncManager.Delete(target, DatabaseFilePath, true);
                }
            }
        }

        internal async Task DeleteFileDataByUniqueId(Guid id, bool needEvent = true)
        {
            var fileDataList = await GetFileDataList();

            if (fileDataList != null)
            {
                var target = fileDataList.FirstOrDefault(f => f.UniqueId == id);

                if (target == null)
                {
                    return;
                }

                LogManager.Instance.Write("Delete FileData share ID : (" + target.ShareID + ")", "DeleteFileDataByUniqueId");
                await SQLiteAsyncManager.Delete(target, DatabaseFilePath, needEvent);
            }
        }

        internal async Task DeleteFileData(FileData fileData, bool needEvent = true)
        {
            if (fileData == null)
            {
                return;
            }

            LogManager.Instance.Write("Delete FileData share ID : (" + fileData.ShareID + ")", "DeleteFileData");
            await SQLiteAsyncManager.Delete(fileData, DatabaseFilePath, needEvent);
        }

        public async Task ClearNotificationData()
        {
            var notificationDataList = await GetNotificationDataList();

            if (notificationDataList == null)
            {
                return;
            }

            // Only Defer-group records that are not DeviceStatus are kept. Records in other
            // groups, and DeviceStatus items in Defer, are deleted.
            var clearNotifications = notificationDataList.Where(x => x.Group != "Defer" || x.NotiCategory == NotificationCategory.DeviceStatus);

            if (clearNotifications != null)
            {
                var result = await SQLiteAsyncManager.Delete(clearNotifications.ToList(), DatabaseFilePath, true);
                if (result > 0)
                {
                    LogManager.Instance.Write($"Delete {result} messages", "ClearNotificationData");
                }
            }

            // Called without a report, so every remaining in-progress record of any category is
            // either marked failed or completed.
            await InitializeShareProgress();
        }

        public void ClearWaitList()
        {
            // Text and URL waits are dropped outright. File waits are removed only where the
            // stored status has finished.
            textUrlWaitingList.Clear();
            ClearFileWaitingList();
        }

        private async Task ClearFileWaitingList()
        {
            if (fileWaitingList.Count == 0)
            {
                return;
            }

            var notificationDataList = await GetNotificationDataList();

            if (notificationDataList == null)
            {
                return;
            }

            var fileDataList = notificationDataList.Where(n => n.NotiCategory == NotificationCategory.File);

            if (fileDataList == null || fileDataList.Count() == 0)
            {
                return;
            }

            int removeCount = 0;

            foreach (var data in fileDataList)
            {
                var target = fileWaitingList.FirstOrDefault(f => f.ShareID == data.ShareID);

                // The finished test reads the status of the cached database record, not of the
                // waiting object.
                if (target != null && data.FileTransferStatus.IsFinished())
                {
                    RemoveDataInFileWaitingList(target);
                    removeCount++;
                }
            }

            LogManager.Instance.Write($"remove item count : {removeCount}", "ClearFileWaitingList");
        }

        public void RemoveNotificationInFileWaitingList(List<Guid> ids)
        {
            try
            {
                var targets = fileWaitingList.Join(ids, n => n.UniqueID, g => g, (n, g) => n);

                if (!targets.Any())
                {
                    return;
                }

                // targets is a lazy join over fileWaitingList. Copying it first avoids changing
                // the list while it is being enumerated, which would throw.
                var removeList = new List<NotificationData>();
                removeList.AddRange(targets);

                foreach (var target in removeList)
                {
                    RemoveDataInFileWaitingList(target);
                }
            }
            catch (Exception e)
            {
                LogManager.Instance.Write(e.StackTrace, "RemoveNotificationInFileWaitingList");
                LogManager.Instance.Write(e.Message, "RemoveNotificationInFileWaitingList");
            }
        }

        internal async Task SetReplyEnableIfNullKey(string packageName, string key, bool isReplyEnable)
        {
            var notificationDataList = await GetNotificationDataList();

            // Runs only when the package equals the constant exactly and the given key has a null
            // segment. Every stored record of that package whose key also has one then gets the
            // new reply flag.
            if (notificationDataList != null && packageName == WhatsAppPackagePartialName && IsNotificationKeyContainsNull(key))
            {
                var targets = notificationDataList.Where(n => n.PackageName == WhatsAppPackagePartialName && IsNotificationKeyContainsNull(n.Key));

                foreach (var target in targets)
                {
                    target.IsReplyEnable = isReplyEnable;
                    await SQLiteAsyncManager.Update(target, DatabaseFilePath, true);
                }
            }
        }

        private bool IsNotificationKeyContainsNull(string key)
        {
            // Splits on the pipe and looks for a whole segment equal to the text null: a|null|b
            // gives true, and a|nullx gives false.
            return key.Split('|').Contains("null");
        }

        internal async Task SaveOgData(Guid id, string title, string description, string url)
        {
            var notificationDataList = await GetNotificationDataList();

            if (notificationDataList != null)
            {
                var target = notificationDataList.FirstOrDefault(n => n.UniqueID == id);

                if (target == null)
                {
                    return;
                }

                // Nothing is saved without a title. With a title, the url is always replaced, but
                // the description only when it is not empty, so an earlier description survives.
                if (!string.IsNullOrEmpty(title))
                {
                    target.OgTitle = title;

                    if (!string.IsNullOrEmpty(description))
                    {
                        target.OgDescription = description;
                    }

                    target.Url = url;
                    await SQLiteAsyncManager.Update(target, DatabaseFilePath, false);
                }
            }
        }

        public async Task UpdateFileTransferProgress(string shareId, FileShareStatus status = FileShareStatus.None, long completedBytes = -1, string groupId = "", bool needUpdate = true)
        {
            LogManager.Instance.Write("(+)", "UpdateFileTransferProgress");

            var target = fileWaitingList.FirstOrDefault(n => n.ShareID == shareId);

            if (target == null)
            {
                return;
            }

            // A negative byte count keeps the stored value; 2048 becomes "2048".
            target.CompletedFileSize = completedBytes >= 0 ? completedBytes.ToString() : target.CompletedFileSize;
            // The status is always replaced, including with the default None when the caller
            // leaves it out.
            target.FileTransferStatus = status;

            // Intermediate progress stays in memory. Only a finished status is written, and
            // without an event.
            if (target.FileTransferStatus.IsFinished())
            {
                await SQLiteAsyncManager.InsertOrReplaceWithChildren(target, DatabaseFilePath, false);
            }
        }

        public async Task UpdatePackageAndFilesTransferProgress(string packageId, FileShareStatus packageStatus, long packageCompletedBytes, List<ShareContentsDataContract> inProgressFileList)
        {
            LogManager.Instance.Write("(+)", "UpdatePackageAndFilesTransferProgress");

            var packageTarget = fileWaitingList.FirstOrDefault(n => n.ShareID == packageId);

            if (packageTarget == null)
            {
                return;
            }

            // A negative package byte count means the size is unknown. The stored size is kept,
            // and sending-side files at 100 percent are then marked Sent.
            bool isCompletedBytesUnknown = packageCompletedBytes < 0;
            packageTarget.CompletedFileSize = isCompletedBytesUnknown ? packageTarget.CompletedFileSize : packageCompletedBytes.ToString();
            packageTarget.FileTransferStatus = packageStatus;

            if (inProgressFileList == null)
            {
                return;
            }

            if (packageTarget.Files == null)
            {
                return;
            }

            foreach (var file in packageTarget.Files)
            {
                var progressFile = inProgressFileList.FirstOrDefault(f => f.ShareId == file.ShareID);

                // Files that have already finished keep their state. Only unfinished files that
                // have a report entry are updated.
                if (progressFile != null && !file.FileTransferStatus.IsFinished())
                {
                    file.CompletedFileSize = progressFile.completedFileBytes.ToString();

                    // At 100 percent, a received file always becomes Received. A sent file takes
                    // the reported status unless the package size is unknown.
                    if (progressFile.Percent == 100)
                    {
                        if (!packageTarget.IsMine)
                        {
                            file.FileTransferStatus = FileShareStatus.Received;
                        }
                        else
                        {
                            file.FileTransferStatus = isCompletedBytesUnknown ? FileShareStatus.Sent : progressFile.FileStatus;
                        }
                    }
                    else
                    {
                        file.FileTransferStatus = progressFile.FileStatus;
                    }
                }
            }

            // The files decide the package status, which is written only once it has finished.
            CheckAllPackageFilesFinished(packageTarget);
            await UpdateFinishedFileDataInDatabase(packageTarget);
        }

        public async Task UpdateShareContent(string shareId, FileShareStatus status, bool needUpdate = true)
        {
            var notificationDataList = await GetNotificationDataList();

            if (notificationDataList == null)
            {
                return;
            }

            // Changes the first stored record with this ShareID, children included, directly in
            // the database.
            var target = notificationDataList.FirstOrDefault(n => n.ShareID == shareId);

            if (target == null)
            {
                return;
            }

            LogManager.Instance.Write($"shareId : {shareId}, status : {status}", "UpdateShareContent");
            target.FileTransferStatus = status;
            await SQLiteAsyncManager.UpdateWithChildren(target, DatabaseFilePath, needUpdate);
        }

        public async Task UpdateFilesTransferProgress(List<Guid> shareIds, List<int> statusList, bool needUpdate = true)
        {
            var updateList = new List<FileData>();

            var fileDataList = await GetFileDataList();

            if (fileDataList == null)
            {
                return;
            }

            if (shareIds == null || !shareIds.Any())
            {
                return;
            }

            if (statusList == null || !statusList.Any())
            {
                return;
            }

            // shareIds and statusList are paired by index, so their counts must match.
            if (shareIds.Count() != statusList.Count())
            {
                return;
            }

            for (int i = 0; i < shareIds.Count; i++)
            {
                string shareId = shareIds[i].ToString();

                if (!string.IsNullOrEmpty(shareId))
                {
                    var target = fileDataList.FirstOrDefault(n => n.ShareID == shareId);

                    if (target == null)
                    {
                        return;
                    }

                    // Statuses arrive as ints and are cast to FileShareStatus, which accepts any
                    // value without checking.
                    var status = (FileShareStatus)statusList[i];

                    // Only changed statuses are collected, so a repeated report writes nothing.
                    if (target.FileTransferStatus != status)
                    {
                        target.FileTransferStatus = status;
                        updateList.Add(target);
                    }
                }
            }

            if (updateList.Count() > 0)
            {
                LogManager.Instance.Write($"updateList count : {updateList.Count}", "UpdateFilesTransferProgress");

                if (updateList.Count() == 1)
                {
                    await SQLiteAsyncManager.UpdateWithChildren(updateList.FirstOrDefault(), DatabaseFilePath, needUpdate);
                }
                else
                {
                    await SQLiteAsyncManager.UpdateAllWithChildren(updateList, DatabaseFilePath, needUpdate);
                }
            }
        }

        public async Task<bool> UpdateFileTransferCompletedResult(string shareId, bool isSuccess, bool isSending)
        {
            LogManager.Instance.Write("(+)", "UpdateFileTransferCompletedResult");

            var target = fileWaitingList.FirstOrDefault(n => n.ShareID == shareId);

            if (target == null)
            {
                LogManager.Instance.Write("CAN NOT FIND", "UpdateFileTransferCompletedResult");
                return false;
            }

            if (target.NotiCategory != NotificationCategory.File)
            {
                return false;
            }

            // Success gives Sent or Received by direction, and failure gives the matching Canceled
            // status.
            if (isSuccess)
            {
                target.FileTransferStatus = isSending ? FileShareStatus.Sent : FileShareStatus.Received;
            }
            else
            {
                target.FileTransferStatus = isSending ? FileShareStatus.SendingCanceled : FileShareStatus.ReceivingCanceled;
            }

            // The completed size is set to the full size in both cases.
            target.CompletedFileSize = target.FileSize;
            // Written with the event raised. The entry stays in the waiting list.
            await SQLiteAsyncManager.InsertOrReplaceWithChildren(target, DatabaseFilePath, true);
            return true;
        }

        public async Task<bool> UpdatePackageTransferCompletedResult(string packageId, bool isSuccess, bool isSending)
        {
            LogManager.Instance.Write("(+)", "UpdatePackageTransferCompletedResult");

            var packageTarget = fileWaitingList.FirstOrDefault(n => n.ShareID == packageId);

            if (packageTarget == null)
            {
                LogManager.Instance.Write("CAN NOT FIND", "UpdatePackageTransferCompletedResult");
                return false;
            }

            if (packageTarget.Files == null)
            {
                LogManager.Instance.Write("packageTarget.Files is null", "UpdatePackageTransferCompletedResult");
                return false;
            }

            if (packageTarget.NotiCategory != NotificationCategory.File)
            {
                return false;
            }

            LogManager.Instance.Write("Check package completed", "UpdatePackageTransferCompletedResult");

            if (isSuccess)
            {
                packageTarget.FileTransferStatus = isSending ? FileShareStatus.Sent : FileShareStatus.Received;
                // On success, the completed size is the sum of the file sizes, so "100" and "250"
                // give "350". Convert.ToInt64 throws on a size that is not a number.
                packageTarget.CompletedFileSize = packageTarget.Files.Sum(f => Convert.ToInt64(f.FileSize)).ToString();
            }
            else
            {
                packageTarget.FileTransferStatus = isSending ? FileShareStatus.SendingCanceled : FileShareStatus.ReceivingCanceled;

                // On failure, only succeeded files count toward the completed size. With none, the
                // stored value stays.
                var succeededFiles = packageTarget.Files.Where(f => f.FileTransferStatus.IsSucceed());

                if (succeededFiles != null && succeededFiles.Count() > 0)
                {
                    packageTarget.CompletedFileSize = succeededFiles.Sum(f => Convert.ToInt64(f.FileSize)).ToString();
                }
            }

            foreach (var file in packageTarget.Files)
            {
                // A succeeded package forces every file to succeeded with its full size. On
                // failure, only in-progress files are canceled, and finished files keep their
                // status.
                if (packageTarget.FileTransferStatus.IsSucceed())
                {
                    if (!file.FileTransferStatus.IsSucceed())
                    {
                        file.FileTransferStatus = isSending ? FileShareStatus.Sent : FileShareStatus.Received;
                        file.CompletedFileSize = file.FileSize;
                    }
                }
                else if (!isSuccess && packageTarget.FileTransferStatus.IsFailed() && file.FileTransferStatus.IsInProgress())
                {
                    file.FileTransferStatus = isSending ? FileShareStatus.SendingCanceled : FileShareStatus.ReceivingCanceled;
                }
            }

            await SQLiteAsyncManager.InsertOrReplaceWithChildren(packageTarget, DatabaseFilePath, true);
            return true;
        }

        public async Task<bool> UpdateTextUrlTransferCompletedResult(string shareId, bool isSuccess, bool isSending)
        {
            LogManager.Instance.Write("(+)", "UpdateTextUrlTransferCompletedResult");

            var notificationDataList = await GetNotificationDataList();

            if (notificationDataList == null)
            {
                return false;
            }

            var target = notificationDataList.FirstOrDefault(n => n.ShareID == shareId);

            if (target == null)
            {
                LogManager.Instance.Write("CAN NOT FIND", "UpdateTextUrlTransferCompletedResult");
                return false;
            }

            // Only text and URL records are handled here. File shares use the methods above.
            if (target.NotiCategory != NotificationCategory.Text && target.NotiCategory != NotificationCategory.URL)
            {
                return false;
            }

            // Only the sending side changes status. A receive completion still writes the record
            // and clears the wait.
            if (isSending)
            {
                target.FileTransferStatus = FileShareStatus.Sent;
            }

            await SQLiteAsyncManager.Update(target, DatabaseFilePath, true);

            var waitingData = textUrlWaitingList.FirstOrDefault(x => x.ShareID == shareId);

            if (waitingData != null)
            {
                textUrlWaitingList.Remove(waitingData);
            }

            return true;
        }

        public async Task UpdateTextUrlTransferCompletedResultUsingWaitingList(string shareId)
        {
            var waitingData = textUrlWaitingList.FirstOrDefault(x => x.ShareID == shareId);

            if (waitingData != null)
            {
                // Works from the kept object, so it succeeds even when the cached table has no row
                // for this share. AddOrReplaceData writes it without the duplicate sweep.
                waitingData.FileTransferStatus = FileShareStatus.Sent;
                await AddOrReplaceData(waitingData, true);
                textUrlWaitingList.Remove(waitingData);
            }
        }
        #endregion



        // others
        #region [Others]
        public async void SetIsRemovedNotification(Guid id, bool isRemoved)
        {
            var notificationDataList = await GetNotificationDataList();
            if (notificationDataList == null)
            {
                return;
            }

            var dataTarget = notificationDataList.FirstOrDefault(n => n.UniqueID == id);

            if (dataTarget == null)
            {
                return;
            }

            // Sets IsRemovedFile on the notification record and writes it without an event.
            dataTarget.IsRemovedFile = isRemoved;
            await SQLiteAsyncManager.Update(dataTarget, DatabaseFilePath, false);
        }

        public async void SetIsRemovedFile(Guid id, bool isRemoved)
        {
            var fileDataList = await GetFileDataList();

            if (fileDataList == null)
            {
                return;
            }

            var fileTarget = fileDataList.FirstOrDefault(f => f.UniqueId == id);

            if (fileTarget == null)
            {
                return;
            }

            fileTarget.IsRemovedFile = isRemoved;
            await SQLiteAsyncManager.Update(fileTarget, DatabaseFilePath, false);
        }

        public async void SetNotificationAlarm(string flowKey, string packageName, bool isAlarmOff)
        {
            var notificationDataList = await GetNotificationDataList();

            if (notificationDataList == null)
            {
                return;
            }

            var datas = notificationDataList.Where(n => n.FlowKey == flowKey);

            if (datas == null)
            {
                return;
            }

            if (datas.Count() == 0)
            {
                return;
            }

            // Only the last record with this flow key changes, and the event is raised.
            var target = datas.LastOrDefault();

            target.IsAlarmOff = isAlarmOff;
            await SQLiteAsyncManager.UpdateWithChildren(target, DatabaseFilePath, true);
        }

        public async Task UpdateFileInformationRequestFromApp(FileUpdateRequestModel fileUpdateRequestModel)
        {
            LogManager.Instance.Write("(+)", "UpdateFileInformationRequestFromApp");

            if (fileUpdateRequestModel == null || fileUpdateRequestModel.Details == null)
            {
                return;
            }

            if (fileUpdateRequestModel.Details.Count == 0)
            {
                return;
            }

            var packageTarget = fileWaitingList.FirstOrDefault(n => n.ShareID == fileUpdateRequestModel.PackageId);

            if (packageTarget == null)
            {
                return;
            }

            // The package takes the first detail's token. Each file takes the token of the detail
            // with its ShareID, and files with no such detail keep their token.
            packageTarget.FileToken = fileUpdateRequestModel.Details.FirstOrDefault().Token;

            if (packageTarget.Files == null)
            {
                return;
            }

            foreach (var file in packageTarget.Files)
            {
                var shareTarget = fileUpdateRequestModel.Details.FirstOrDefault(d => d.ShareId == file.ShareID);

                if (shareTarget != null)
                {
                    file.FileToken = shareTarget.Token;
                }
            }

            // The new tokens reach the database only if the package has already finished.
            // Otherwise they stay in the waiting object.
            await UpdateFinishedFileDataInDatabase(packageTarget);
        }

        private async Task UpdateFinishedFileDataInDatabase(NotificationData packageTarget)
        {
            // This is the write gate for waiting packages. Changes made while in progress stay in
            // memory, and finished packages are written with their children and no event.
            if (packageTarget.FileTransferStatus.IsFinished())
            {
                LogManager.Instance.Write("(+)", "UpdateFinishedFileDataInDatabase");
                await SQLiteAsyncManager.InsertOrReplaceWithChildren(packageTarget, DatabaseFilePath, false);
            }
        }

        private void RegisterSQLiteManagerCompletedEvent()
        {
            // Removing the handler before adding it keeps this instance from being attached twice
            // if registration runs again.
            SQLiteAsyncManager.Completed -= SQLiteManager_Completed;
            SQLiteAsyncManager.Completed += SQLiteManager_Completed;
        }

        private async Task CreateTables()
        {
            // Both tables are created before every full read of either cache.
            await SQLiteAsyncManager.CreateTable<NotificationData>(DatabaseFilePath);
            await SQLiteAsyncManager.CreateTable<FileData>(DatabaseFilePath);
        }

        public async Task<List<NotificationData>> GetNotificationDataList(bool callToList = false)
        {
            // callToList forces a reload. Otherwise the cached list is returned, including objects
            // that other methods have changed in memory but not yet written.
            if (notificationDataList == null || callToList)
            {
                await CreateTables();
                notificationDataList = await SQLiteAsyncManager.ToList<NotificationData>(DatabaseFilePath);
            }

            return notificationDataList;
        }

        public async Task<List<FileData>> GetFileDataList(bool callToList = false)
        {
            if (fileDataList == null || callToList)
            {
                await CreateTables();
                fileDataList = await SQLiteAsyncManager.ToList<FileData>(DatabaseFilePath);
            }

            return fileDataList;
        }

        private async void SQLiteManager_Completed(object sender, SQLiteCompletedEventArgs args)
        {
            // Waits 200 ms before reloading both caches, so reads made during that window still
            // see the old rows.
            await Task.Delay(TimeSpan.FromMilliseconds(200));
            await UpdateDatabaseList();

            // The timestamp is taken after the reload finishes, so it marks when the caches became
            // current.
            latestUpdatedTime = DateTime.UtcNow.Ticks;

            var notiData = args.CompletedObjects?.FirstOrDefault();

            // With no completed objects, listeners still get a notice if one was asked for. It
            // carries no ids, and its type is FlowHistory for FileData and Unknown otherwise.
            if (args.CompletedObjects == null || notiData == null)
            {
                LogManager.Instance.Write($"[{args.Type}] ({args.CompletedCount})", "SQLiteManager_Completed");

                if (args.NeedEvent)
                {
                    FlowSessionManager.Instance.OnNotificationDataUpdated(null, args.Type, GetNotificationType(args), args.DataType);
                }

                return;
            }

            List<Guid> targetList = null;
            NotificationDataType updateArgsType = Quavilor.ValnoRia.Notification.Data.NotificationDataType.Unknown;

            // The cases test args.DataType, not the object's type. The object only shows that the
            // list is not empty, and any other data type is logged with no notice sent.
            switch (notiData)
            {
                case object o when args.DataType == NotificationDataType:
                    (targetList, updateArgsType) = GetNotificationDataUpdatedArgs(args);
                    break;
                case object o when args.DataType == FileDataType:
                    (targetList, updateArgsType) = GetFileDataUpdatedArgs(args);
                    break;
                default:
                    LogManager.Instance.Write($"[{args.Type}] ({args.CompletedCount}) - type : {args.DataType}", "SQLiteManager_Completed");
                    return;
            }

            // A completion that touched no rows is logged but still forwarded.
            if (args.CompletedCount < 1)
            {
                LogManager.Instance.Write($"[{args.Type}] ({args.CompletedCount})", "SQLiteManager_Completed");
            }

            if (args.NeedEvent)
            {
                // An empty id list is sent as null.
                FlowSessionManager.Instance.OnNotificationDataUpdated((targetList?.Count > 0 ? targetList : null), args.Type, updateArgsType, args.DataType);
            }
        }

        public async Task UpdateDatabaseList()
        {
            // Reloads both caches from the database, notifications first.
            await GetNotificationDataList(true);
            await GetFileDataList(true);
        }

        private NotificationDataType GetNotificationType(SQLiteCompletedEventArgs args, NotificationData notiData = null)
        {
            // FileData changes are always FlowHistory. Notification changes are FlowHistory for
            // the shared-contents group, Notifications for other groups, and Unknown without a
            // record.
            if (args.DataType == FileDataType)
            {
                return Quavilor.ValnoRia.Notification.Data.NotificationDataType.FlowHistory;
            }

            if (notiData == null)
            {
                return Quavilor.ValnoRia.Notification.Data.NotificationDataType.Unknown;
            }

            if (notiData.Group == NotificationData.SharedContentsGroupName)
            {
                return Quavilor.ValnoRia.Notification.Data.NotificationDataType.FlowHistory;
            }

            return Quavilor.ValnoRia.Notification.Data.NotificationDataType.Notifications;
        }

        private (List<Guid>, NotificationDataType) GetNotificationDataUpdatedArgs(SQLiteCompletedEventArgs args)
        {
            List <Guid> results = new List<Guid>();
            NotificationDataType updateArgsType = Quavilor.ValnoRia.Notification.Data.NotificationDataType.None;
            NotificationData lastNotidata = null;

            // Every completed object is read as a NotificationData, and the update type comes from
            // the last one.
            foreach (object notification in args.CompletedObjects)
            {
                var watchNotificationData = notification as NotificationData;

                results.Add(watchNotificationData.UniqueID);

                lastNotidata = watchNotificationData;
            }

            if (lastNotidata != null)
            {
                updateArgsType = GetNotificationType(args, lastNotidata);

                if (args.CompletedCount > 1)
                {
                    LogManager.Instance.WriteNotificationDataUpdatedArgs($"[{args.Type}] ({args.CompletedCount}) - Last Item : {lastNotidata.Group} | {lastNotidata.Tag}", lastNotidata.UniqueID.ToString(), lastNotidata.Title, lastNotidata.Content, "GetNotificationDataUpdatedArgs");
                }
                else if (args.CompletedCount == 1)
                {
                    LogManager.Instance.WriteNotificationDataUpdatedArgs($"[{args.Type}] - {lastNotidata.Group} | {lastNotidata.Tag}", lastNotidata.UniqueID.ToString(), lastNotidata.Title, lastNotidata.Content, "GetNotificationDataUpdatedArgs");
                }
            }

            return (results, updateArgsType);
        }

        private (List<Guid>, NotificationDataType) GetFileDataUpdatedArgs(SQLiteCompletedEventArgs args)
        {
            var results = new List<Guid>();
            FileData lastFileData = null;

            foreach (object file in args.CompletedObjects)
            {
                var fileData = file as FileData;
                // File changes are reported by ShareID parsed as a Guid, so each ShareID must be
                // in Guid form; Guid.Parse throws otherwise.
                results.Add(Guid.Parse(fileData.ShareID));
                lastFileData = fileData;
            }

            if (lastFileData != null)
            {
                if (args.CompletedCount > 1)
                {
                    LogManager.Instance.WriteFileDataUpdatedArgs($"[{args.Type}] ({args.CompletedCount}) - Last Item :", lastFileData.UniqueId.ToString(), lastFileData.ShareID,
                        lastFileData.GetParentShareId(), lastFileData.FilePath, "GetFileDataUpdatedArgs");
                }
                else if (args.CompletedCount == 1)
                {
                    LogManager.Instance.WriteFileDataUpdatedArgs($"[{args.Type}] -", lastFileData.UniqueId.ToString(), lastFileData.ShareID,
                        lastFileData.GetParentShareId(), lastFileData.FilePath, "GetFileDataUpdatedArgs");
                }
            }

            // File changes are always typed FlowHistory.
            return (results, Quavilor.ValnoRia.Notification.Data.NotificationDataType.FlowHistory);
        }
        #endregion
    }
}
