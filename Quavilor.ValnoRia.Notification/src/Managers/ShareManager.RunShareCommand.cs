/*
 * Handles share start and stop commands from the peer. Both kinds are queued on commandQueue,
 * which is created with a count of 1. A stop becomes a receiver-side CancelFileTransfer. A start
 * records its first share id, hands text and URL items to their services at once, and collects
 * file items into one FileTransferInfo whose per-file lists stay index-aligned. It also detects
 * resends from stored data. The info then goes to the file receiving service; when a transfer is
 * already running and space allows, the new files are readied directly.
 */
using Quavilor.Foundation.Diagnostics;
using Quavilor.ValnoRia.Analytics;
using Quavilor.ValnoRia.Notification.Configuration;
using Quavilor.ValnoRia.Notification.Data;
using Quavilor.ValnoRia.Notification.DataContracts;
using Quavilor.ValnoRia.Notification.Messages;
using Quavilor.ValnoRia.Notification.Sender;
using Quavilor.ValnoRia.Version;
using Quavilor.Storage;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Quavilor.ValnoRia.Notification.Managers
{
    public partial class ShareManager
    {
        public async Task WaitAndRunShareStartCommand(List<ShareContentsDataContract> shareContentsList)
        {
            LogManager.Instance.Write("In");
            await commandQueue.Enqueue(()=> RunShareStartCommand(shareContentsList));
            LogManager.Instance.Write("Out");
        }

        public async Task WaitAndRunShareStopCommand(string shareId)
        {
            LogManager.Instance.Write("In");
            await commandQueue.Enqueue(() => RunShareStopCommand(shareId));
            LogManager.Instance.Write("Out");
        }

        /// <summary>
        /// An empty share id cancels everything. Any other id cancels that id, as receiver.
        /// </summary>
        private async Task RunShareStopCommand(string shareId)
        {
            if (string.IsNullOrEmpty(shareId))
            {
                await CancelFileTransfer(null, false);
            }
            else
            {
                await CancelFileTransfer(new List<string>() { shareId}, false);
            }
        }

        /// <summary>
        /// Order: record the first id, walk the items, leave when only text or URLs came, then
        /// start the file receive. Resend state collected in helper is read later by
        /// GetReceivedPackageId.
        /// </summary>
        private async Task RunShareStartCommand(List<ShareContentsDataContract> shareContentsList) 
        {
            LogManager.Instance.Write("(+)");

            if (shareContentsList == null)
            {
                return;
            }

            var fileTransferInfo = new FileTransferInfo();
            // The creation time is stored as UTC ticks in text form.
            fileTransferInfo.CreatedTicks = DateTime.UtcNow.Ticks.ToString();
            var helper = new RunShareStartCommandData();

            // The id is recorded before any awaits, so a stop queued next can find it through
            // CheckShareStartAndImmediatelyStop.
            SaveFirstShareId(shareContentsList); // Just save first share content's shareId

            await LoopForReceivedShareStartCommand(shareContentsList, fileTransferInfo, helper);

            if (NonFileTransferRequest(fileTransferInfo))
            {
                return;
            }

            await RunReceivedFileShareStart(fileTransferInfo, helper);
        }

        /// <summary>
        /// Only FILE and DROP starts are recorded, and only the first item's id. Recording an id
        /// again moves it to the end of the list.
        /// </summary>
        private void SaveFirstShareId(List<ShareContentsDataContract> shareContentsList)
        {
            if (shareContentsList == null)
            {
                return;
            }

            var firstContent = shareContentsList.FirstOrDefault();
            if (firstContent == null)
            {
                return;
            }

            if (firstContent.ContentType != ShareManager.FileContentType && firstContent.ContentType != ShareManager.DropFileContentType)
            {
                return;
            }

            SetReceivedShareStartId(firstContent.ShareId);
        }

        /// <summary>
        /// Appends one value per file to each list of fileTransferInfo in the same order, so index
        /// i always describes the same file. Unique ids group files: by ParentId run when the
        /// content is not one folder, and by second-level subfolder when it is. Example in one
        /// folder: Root\a.txt, Root\Sub\b.txt, Root\Sub\c.txt get a new id, then G1, then G1.
        /// </summary>
        private async Task LoopForReceivedShareStartCommand(List<ShareContentsDataContract> shareContentsList, FileTransferInfo fileTransferInfo, RunShareStartCommandData helper)
        {
            // Text and URL items count here too. All-empty ParentIds also give true, so plain
            // loose files go through the subfolder branch, where each gets its own id.
            bool isOnlyOneFolder = ReceiveContentIsOnlyOneFolder(shareContentsList);
            string tempFolderParentId = string.Empty;
            Guid tempFolderUniqueId = Guid.Empty;
            string tempSubFolderName = string.Empty;

            foreach (var content in shareContentsList)
            {
                if (TextOrUrlType(content.ContentType))
                {
                    await RunReceivedTextUrl(content);
                }
                else if (FileOrDropType(content.ContentType) && content.FileInfoData != null)
                {
                    // Only the first detected resend counts; once IsResend is set, later items are
                    // not checked.
                    await CheckResend(content, helper);

                    // The real path can differ from the sent name after renaming or a resend. An
                    // empty path makes GetRealReceiveFileName fall back to the sent name.
                    var realReceiveFileName = GetRealReceiveFileName(await GetRealReceiveFilePath(content), content.FileInfoData.FileName);
                    fileTransferInfo.FileNames.Add(realReceiveFileName);
                    var relativeFilePath = GetReceiveRelativeFilePath(content, realReceiveFileName);
                    fileTransferInfo.RelativeFilePaths.Add(relativeFilePath);
                    
                    // TotalFileSizes feeds the free space check in RunReceivedFileShareStart.
                    helper.TotalFileSizes += content.FileInfoData.FileSize;
                    fileTransferInfo.FileSizes.Add((ulong)content.FileInfoData.FileSize);

                    // Guid.Parse throws on a share id that is not a Guid.
                    fileTransferInfo.FileGuids.Add(Guid.Parse(content.ShareId));
                    fileTransferInfo.FolderGuids.Add(GetReceiveFolderShareId(content.ParentId));
                    fileTransferInfo.FileTokens.Add(GetReceiveFileToken(content.ContentType));
                    fileTransferInfo.DropFolderPaths.Add(GetReceiveDropFolderPath(content.ContentType));
                    fileTransferInfo.IvStrings.Add(content.FileInfoData.IvString);

                    // Not one folder: files in the same ParentId run share one id, and loose files
                    // each get a new one.
                    if (!isOnlyOneFolder)
                    {
                        (tempFolderParentId, tempFolderUniqueId) =
                            GetTempReceiveFolderIds(content.ParentId, tempFolderUniqueId, tempFolderParentId);

                        fileTransferInfo.UniqueIds.Add(GetReceiveUniqueId(tempFolderUniqueId));
                    }
                    else
                    {
                        string folderName = GetSubFolderNameForOnlyOneFolder(relativeFilePath);
                        // A file directly under the single folder has no subfolder, so it gets its
                        // own id and ends any current subfolder run.
                        if (string.IsNullOrEmpty(folderName)) // no subfolder
                        {
                            tempSubFolderName = string.Empty;
                            fileTransferInfo.UniqueIds.Add(Guid.NewGuid());
                        }
                        else
                        {
                            // A new subfolder name starts a new shared id. Example: Sub, Sub,
                            // Other give G1, G1, G2.
                            if (tempSubFolderName != folderName)
                            {
                                tempSubFolderName = folderName;
                                tempFolderUniqueId = Guid.NewGuid();
                            }
                            fileTransferInfo.UniqueIds.Add(tempFolderUniqueId);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// True when every item has the same ParentId, including when all are empty. A null list
        /// gives false. Example: ParentIds P, P, P give true; P, empty give false.
        /// </summary>
        private bool ReceiveContentIsOnlyOneFolder(List<ShareContentsDataContract> shareContentsList)
        {
            if (shareContentsList != null)
            {
                var parentId = shareContentsList.Select(sc => sc.ParentId);
                return (parentId.Distinct().Count() == 1);
            }

            return false;
        }

        private bool TextOrUrlType(string contentType)
        {
            return (contentType == TextContentType || contentType == UrlContentType);
        }

        private bool FileOrDropType(string contentType)
        {
            return (contentType == FileContentType || contentType == DropFileContentType);
        }

        /// <summary>
        /// Items with no text data are ignored. Peers at version 10.0 or higher get an
        /// acknowledgement before the text or URL is handed to its service.
        /// </summary>
        private async Task RunReceivedTextUrl(ShareContentsDataContract content)
        {
            if (content.TextInfoData == null)
            {
                return;
            }

            bool isVersion10 = VersionChecker.Instance.IsTargetDeviceNotificationVersionEqualOrHigherThanThisVersion(10.0);
            if (isVersion10)
            {
                await SendTextUrlShareAcknowledge(content.ShareId);
            }

            if (content.ContentType == UrlContentType)
            {
                await AppServiceManager.RunUrlTransferService(content.TextInfoData.Title, content.TextInfoData.Body, content.ShareId, null);
            }
            else
            {
                await AppServiceManager.RunTextTransferService(content.TextInfoData.Title, content.TextInfoData.Body, content.ShareId);
            }
        }

        /// <summary>
        /// A stored notification with this share id means a single file is being resent. A stored
        /// file record means a file of a package is being resent; its package id and the package's
        /// stored file list are kept for GetReceivedPackageId.
        /// </summary>
        private async Task CheckResend(ShareContentsDataContract content, RunShareStartCommandData helper)
        {
            if (helper.IsResend == true)
            {
                return;
            }

            // Resent single file
            var notification = await NotificationDataManager.Instance.GetNotificationByShareId(content.ShareId, true);
            if (notification != null)
            {
                helper.IsResend = true;
                LogManager.Instance.Write("Single file Resend");
                return;
            }

            // Resent file of a package
            var data = await NotificationDataManager.Instance.GetFileDataByShareId(content.ShareId);
            if (data != null)
            {
                helper.IsResend = true;
                helper.TempPackageId = data.GetParentShareId();
                helper.ExistPackageFileDataList = await NotificationDataManager.Instance.GetFileDataListByParentShareId(helper.TempPackageId);
                LogManager.Instance.Write("Multi file Resend - tempPackageId : " + helper.TempPackageId);
            }
        }

        /// <summary>
        /// Builds the target path under the FILE or drop folder and creates directories for nested
        /// names. A resend reuses the saved path when that file exists and is not empty. Otherwise
        /// it picks a non-duplicate path and creates an empty file there to take the name. When
        /// that fails, a name made of ticks plus the original extension is tried in the same
        /// folder, and if that fails too the result is an empty string.
        /// </summary>
        private async Task<string> GetRealReceiveFilePath(ShareContentsDataContract content)
        {
            bool isFolderTransfer = IsFolderTransfer(content.ParentId);
            string fullPath = await GetReceiveFileFullPathFromCommand(content);
            if (FileNameHasFolder(content.FileInfoData.FileName) == true)
            {
                CreateFolderForReceivingFiles(fullPath);
            }

            string savedReceiveFileFullPath = await GetSavedReceiveFileFullPath(content.ShareId);

            string resultFilePath = string.Empty;
            if (NeedResendReceiveFile(savedReceiveFileFullPath, content.FileInfoData.FileSize, isFolderTransfer) == true)
            {
                resultFilePath = savedReceiveFileFullPath;
                LogManager.Instance.Write("Resend File Path : " + resultFilePath);
                return resultFilePath;
            }

            try
            {
                resultFilePath = FileManager.GetFilePathWithoutDuplication(fullPath, false);
                using (var fs = new FileStream(resultFilePath, FileMode.Create))
                {
                    // Make the unique file name and path.
                }
            }
            catch(Exception ex)
            {
                LogManager.Instance.Write("Wrong file name!!! Exception : " + ex.Message);

                try
                {
                    // Example: for sent name photos/a.jpg the fallback name is the current ticks
                    // followed by .jpg.
                    var name = DateTime.Now.Ticks.ToString() + "." + GetPlainReceiveFileName(content.FileInfoData.FileName).Split('.').Last();
                    resultFilePath = FileManager.GetFilePathWithoutDuplication(Path.Combine(Path.GetDirectoryName(fullPath), name), false);
                    using (var fs = new FileStream(resultFilePath, FileMode.Create))
                    {
                        // Make the ticks file name and path.
                    }
                }
                catch(Exception ex2)
                {
                    LogManager.Instance.Write("Wrong file name!!! (Ticks) Exception : " + ex2.Message);
                }
            }

            return resultFilePath;
        }

        private bool IsFolderTransfer(string parentId)
        {
            return string.IsNullOrEmpty(parentId) == false;
        }

        /// <summary>
        /// Folder name parts in the sent name become Windows subfolders under the receive folder.
        /// </summary>
        private async Task<string> GetReceiveFileFullPathFromCommand(ShareContentsDataContract content)
        {
            return Path.Combine(await GetReceiveFolderPath(content.ContentType), GetWindowsRelativePath(content.FileInfoData.FileName));
        }

        /// <summary>
        /// FILE content goes to the flow folder path, and every other type goes to the drop folder.
        /// </summary>
        private async Task<string> GetReceiveFolderPath(string contentType)
        {
            return contentType == FileContentType
                ? await FlowFolders.GetFlowFolderPath()
                : FlowFolders.DropFolder;
        }

        /// <summary>
        /// Turns '/' into '\' and drops empty segments, segments made only of spaces and dots, and
        /// segments containing the volume separator. Example: ../a/./C:/b.txt becomes a\b.txt,
        /// since "..", "." and "C:" are removed.
        /// </summary>
        private string GetWindowsRelativePath(string relativeFileName)
        {
            if (string.IsNullOrEmpty(relativeFileName))
            {
                return string.Empty;
            }

            var segments = relativeFileName.Replace('/', '\\')
                .Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries)
                .Where(s => s.Trim(' ', '.').Length > 0 && s.IndexOf(Path.VolumeSeparatorChar) < 0);

            return string.Join("\\", segments);
        }

        /// <summary>
        /// Names from the peer use '/', because SendFileShareContent converts relative paths that
        /// way, so more than one part means folders.
        /// </summary>
        private bool FileNameHasFolder(string fileName)
        {
            return fileName.Split('/').Count() > 1;
        }

        /// <summary>
        /// Failures are only logged. The following file creation then fails too and falls back to
        /// the ticks name.
        /// </summary>
        private void CreateFolderForReceivingFiles(string fullPath)
        {
            try
            {
                string directory = Path.GetDirectoryName(fullPath);
                if (!Directory.Exists(directory)) // Create folder
                {
                    Directory.CreateDirectory(directory);
                }

            }
            catch(Exception ex)
            {
                LogManager.Instance.Write("Create Folder Failed Exception : " + ex.Message);
            }
        }

        /// <summary>
        /// The file record is checked first, then the notification record. The result is an empty
        /// string when neither exists.
        /// </summary>
        private async Task<string> GetSavedReceiveFileFullPath(string shareId)
        {
            string savedReceiveFileFullPath = string.Empty;
            var data = await NotificationDataManager.Instance.GetFileDataByShareId(shareId);
            if (data != null) // file data
            {
                savedReceiveFileFullPath = Path.Combine(data.ReceivedFolderPath, data.RelativeFilePath);
                LogManager.Instance.Write("ReceivedFolderPath : " + data.ReceivedFolderPath + " | RelativeFilePath : " + data.RelativeFilePath);
            }
            else
            {
                var notificationData = await NotificationDataManager.Instance.GetNotificationByShareId(shareId, false);
                if (notificationData != null) // file package data
                {
                    savedReceiveFileFullPath = Path.Combine(notificationData.ReceivedFolderPath, notificationData.RelativeFilePath);
                    LogManager.Instance.Write("savedReceiveFileFullPath : " + savedReceiveFileFullPath);
                }
            }

            return savedReceiveFileFullPath;
        }

        /// <summary>
        /// A saved path counts as resendable only when it is non-empty and points to an existing
        /// file of non-zero size. Zero-byte leftovers are treated as new files.
        /// </summary>
        private bool NeedResendReceiveFile(string fullPath, long totalFileSize, bool isFolderTransfer)
        {
            if(string.IsNullOrEmpty(fullPath))
            {
                return false;
            }

            if(File.Exists(fullPath) == false)
            {
                return false;
            }

            if(FileManager.GetFileSize(fullPath) == 0)
            {
                return false;
            }

            return true;
        }

        private string GetPlainReceiveFileName(string fileName)
        {
            return fileName.Split('/').Last();
        }

        /// <summary>
        /// The name is taken from the real path when there is one, otherwise from the name the peer
        /// sent.
        /// </summary>
        private string GetRealReceiveFileName(string filePath, string newFileName)
        {
            string finalFileName = string.Empty;
            if (string.IsNullOrEmpty(filePath) == false)
            {
                finalFileName = Path.GetFileName(filePath);
                LogManager.Instance.Write("Real File Path : " + filePath);
            }
            else
            {
                finalFileName = newFileName;
                LogManager.Instance.Write("No FilePath - New File Name : " + finalFileName);
            }

            return finalFileName;
        }

        /// <summary>
        /// Example: sent name Root/Sub/b.txt with real name r gives Root\Sub\r, keeping the folder
        /// part and replacing the file name.
        /// </summary>
        private string GetReceiveRelativeFilePath(ShareContentsDataContract content, string realReceiveFileName)
        {
            return Path.Combine(Path.GetDirectoryName(GetWindowsRelativePath(content.FileInfoData.FileName)), realReceiveFileName);
        }

        private Guid GetReceiveFolderShareId(string parentId)
        {
            return IsFolderTransfer(parentId) ? Guid.Parse(parentId) : Guid.Empty;
        }

        /// <summary>
        /// FILE items get the incoming folder token and DROP items an empty token;
        /// GetReceiveDropFolderPath does the opposite.
        /// </summary>
        private string GetReceiveFileToken(string contentType)
        {
            return (contentType == DropFileContentType) ? string.Empty : FlowFolders.IncomingFolderToken;
        }

        private string GetReceiveDropFolderPath(string contentType)
        {
            return (contentType == DropFileContentType) ? FlowFolders.DropFolder : string.Empty;
        }

        /// <summary>
        /// Carries the current folder run. A loose file returns empty values, which resets the
        /// state. A first or changed ParentId gets a new id. Example: P, P, loose, P gives G1, G1,
        /// then a new id from GetReceiveUniqueId, then G3, because the loose file reset the run.
        /// </summary>
        private (string, Guid) GetTempReceiveFolderIds(string parentId, Guid previousFolderUniqueId, string previousFolderParentId)
        {
            if (!IsFolderTransfer(parentId))
            {
                return (string.Empty, Guid.Empty);
            }

            if (string.IsNullOrEmpty(previousFolderParentId)) // Set initial parentId
            {
                previousFolderParentId = parentId;
            }

            if(previousFolderParentId != parentId) // next folder
            {
                previousFolderParentId = parentId;
                previousFolderUniqueId = Guid.Empty; // To make new folder unique id
            }

            if (previousFolderUniqueId == Guid.Empty) // first file or folder
            {
                previousFolderUniqueId = Guid.NewGuid();
            }

            return (previousFolderParentId, previousFolderUniqueId);
        }

        /// <summary>
        /// The empty Guid, which loose files get, is replaced by a fresh id.
        /// </summary>
        private Guid GetReceiveUniqueId(Guid tempFolderUniqueGuid)
        {
            return (tempFolderUniqueGuid == Guid.Empty) ? Guid.NewGuid() : tempFolderUniqueGuid;
        }

        /// <summary>
        /// No file names means the start held only text or URL items, and they are already handled.
        /// </summary>
        private bool NonFileTransferRequest(FileTransferInfo fileTransferInfo)
        {
            return fileTransferInfo.FileNames.Count <= 0; // Expected Only Text or URL transfer
        }

        /// <summary>
        /// A previous Failed state is cleared so it does not block this start. Then the package id
        /// is chosen, the UI-only decision is made, and the info goes to the file receiving
        /// service. The first file id is remembered for the next start's UI-only check.
        /// </summary>
        private async Task RunReceivedFileShareStart(FileTransferInfo fileTransferInfo, RunShareStartCommandData helper)
        {

            if (ShareStatus == ShareStatus.Failed)
            {
                ShareStatus = ShareStatus.None;
            }

            fileTransferInfo.PackageId = GetReceivedPackageId(fileTransferInfo, helper);
            LogManager.Instance.Write(string.Format("packageId : {0}", fileTransferInfo.PackageId));

            // Free space comes from the drop folder when the first drop path is non-empty,
            // otherwise from the incoming folder.
            fileTransferInfo.IsOnlyForUIUpdate
                = IsOnlyForUiUpdateAboutReceivingFiles(
                        GetFreeSpace(fileTransferInfo.DropFolderPaths.FirstOrDefault()),
                        helper.TotalFileSizes);

            await AppServiceManager.RunFileReceivingService(
                    new FileMessage.FileMessageBuilder()
                        .SetTransferInfo(fileTransferInfo, DateTime.UtcNow.Ticks)
                        .Build(),
                    false);

            // During a running transfer the new files are readied here directly, with the tag from
            // AddReceivedFileContentsData.
            if (fileTransferInfo.IsOnlyForUIUpdate)
            {
                await RunShareStartCommandOnlyForUIUpdate(fileTransferInfo);
            }

            previousFileShareId = fileTransferInfo.FileGuids.FirstOrDefault().ToString();
        }

        /// <summary>
        /// A multi-file resend reuses the stored package id, so the same package record is
        /// continued; otherwise a new id is made or none is used.
        /// </summary>
        private Guid GetReceivedPackageId(FileTransferInfo fileTransferInfo, RunShareStartCommandData helper)
        {
            int packageFileCount = helper.ExistPackageFileDataList == null ? 0 : helper.ExistPackageFileDataList.Count;

            bool isMultiFileResend = IsMultiFileResend(
                                        helper.IsResend,
                                        fileTransferInfo.FileNames.Count,
                                        packageFileCount,
                                        fileTransferInfo.FolderGuids.FirstOrDefault());

            return GetPackageId(
                        fileTransferInfo.FileNames.Count,
                        fileTransferInfo.FolderGuids.FirstOrDefault(),
                        isMultiFileResend ? helper.TempPackageId : string.Empty);
        }

        /// <summary>
        /// True only for a resend that has more than one file or a folder, with a file count equal
        /// to the stored package's count. Example: 3 files resent and 3 stored gives true; 3
        /// against 4 stored gives false and a new package id.
        /// </summary>
        private bool IsMultiFileResend(bool isResend, int fileCount, int packageFileCount, Guid firstFolderGuid)
        {
            if (isResend == false)
            {
                return false;
            }

            if (fileCount <= 1 && (firstFolderGuid == Guid.Empty))
            {
                return false;
            }

            if (fileCount == 0)
            {
                return false;
            }

            if (fileCount == packageFileCount)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// An existing package id wins. Otherwise more than one file, or a folder, gets a new Guid,
        /// and one loose file gets Guid.Empty, which other methods treat as a file with no package.
        /// Guid.Parse throws on an existing id that is not a Guid.
        /// </summary>
        private Guid GetPackageId(int count, Guid firstFolderGuid, string existPackageId)
        {
            if (string.IsNullOrEmpty(existPackageId) == false)
            {
                return Guid.Parse(existPackageId);
            }

            if (count > 1 || firstFolderGuid != Guid.Empty)
            {
                return Guid.NewGuid();
            }

            return Guid.Empty;
        }

        /// <summary>
        /// True only when a transfer is already running, the free space is strictly greater than
        /// the total size, and the previous start's first file is still in inProgressFileList.
        /// Example: free space equal to the total size gives false.
        /// </summary>
        private bool IsOnlyForUiUpdateAboutReceivingFiles(long freeSpace, long totalFileSizes)
        {
            if (!isFileSharing)
            {
                return false;
            }

            if (freeSpace <= totalFileSizes)
            {
                return false;
            }

            var fileContents = inProgressFileList?.FirstOrDefault(x => x.ShareId == previousFileShareId);
            if (fileContents == null)
            {
                return false;
            }

            return true;
        }

        private async Task RunShareStartCommandOnlyForUIUpdate(FileTransferInfo fileTransferInfo)
        {
            await ReadyToStartFileTransferForReceive(
                    fileTransferInfo,
                    FlowSessionManager.Instance.AddReceivedFileContentsData(fileTransferInfo));
        }
    }
}
