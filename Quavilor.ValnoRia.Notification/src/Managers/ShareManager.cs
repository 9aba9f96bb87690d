/*
 * Builds the share entries for a transfer from the caller's parameters. A text or URL type gives
 * one entry. A FILE or DROP type gives one entry per file path, built from index-aligned lists,
 * with a group id, parent folder, unique id, folder progress flag and file info. Any exception is
 * logged and turns into a null result, which ReadyToStartFileTransfer treats as failure and
 * SendShareContent as nothing to send.
 */
using Quavilor.Collections.Generic;
using Quavilor.Foundation.Diagnostics;
using Quavilor.ValnoRia.Notification.Configuration;
using Quavilor.ValnoRia.Notification.Data;
using Quavilor.ValnoRia.Notification.DataContracts;
using Quavilor.ValnoRia.Notification.Managers;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Storage.Streams;

namespace Quavilor.ValnoRia.Notification.Managers
{
    public partial class ShareManager
    {
        /// <summary>
        /// A null result means an exception occurred. An empty list means a file type was given no
        /// file paths.
        /// </summary>
        public async Task<List<ShareContentsDataContract>> GetShareContentsDataContractList(string type, string title, string body, Point dropPoint, List<Guid> shareIds, List<Guid> uniqueIds, Guid packageId, bool isSending = true, List<string> filePaths = null, List<ulong> fileSizes = null, List<string> relativeFilePaths = null, List<Guid> folderShareIds = null, List<string> dropFolderPaths = null, List<string> ivStrings = null, string tag = "")
        {
            LogManager.Instance.Write("(+)");
            
            try
            {
                if (IsForFileShare(type) == false)
                {
                    return GetTextUrlShareContentsDataContractList(type,title, body, shareIds, isSending);
                }

                return await GetFileShareContentsDataContractList(type, title, body, dropPoint, shareIds, uniqueIds, packageId, isSending, filePaths, fileSizes, relativeFilePaths, folderShareIds, dropFolderPaths, ivStrings, tag);
            }
            catch (Exception ex)
            {
                LogManager.Instance.Write("Exception : " + ex.Message);
            }

            return null;
        }

        private bool IsForFileShare(string type)
        {
            return (type == FileContentType || type == DropFileContentType);
        }

        /// <summary>
        /// Uses the first share id and the Unknown status. Text bodies have '\r' replaced by '\n',
        /// and URL bodies stay as they are. Example: "a\r\nb" becomes "a\n\nb".
        /// </summary>
        private List<ShareContentsDataContract> GetTextUrlShareContentsDataContractList(string type, string title, string body, List<Guid> shareIds, bool isSending)
        {
            LogManager.Instance.Write("(+)");

            var shareContentsList = new List<ShareContentsDataContract>();

            var shareContentsData = new ShareContentsDataContract()
            {
                ContentType = type,
                ShareId = shareIds.FirstOrDefault().ToString(),
                IsSending = isSending,
                FileStatus = FileShareStatus.Unknown
            };
            shareContentsData.TextInfoData = new TextDataContract()
            {
                Title = title,
                Body = type == UrlContentType ? body : body.Replace("\r", "\n")
            };

            shareContentsList.Add(shareContentsData);

            return shareContentsList;
        }

        /// <summary>
        /// The lists are index-aligned with filePaths. folderShareIds and relativeFilePaths are
        /// indexed directly, so a shorter list throws, and the public caller turns that into null.
        /// </summary>
        private async Task<List<ShareContentsDataContract>> GetFileShareContentsDataContractList(string type, string title, string body, Point dropPoint, 
            List<Guid> shareIds, List<Guid> uniqueIds, Guid packageId, bool isSending = true, List<string> filePaths = null, List<ulong> fileSizes = null, 
            List<string> relativeFilePaths = null, List<Guid> folderShareIds = null, List<string> dropFolderPaths = null, List<string> ivStrings = null, string tag = "")
        {
            LogManager.Instance.Write("(+)");

            var shareContentsList = new List<ShareContentsDataContract>();
            if (filePaths == null)
            {
                return shareContentsList;
            }
            if (filePaths.Count == 0)
            {
                return shareContentsList;
            }

            // One group id, taken from the first share id or from the tag, covers the whole batch.
            string groupId = await GetFileDataContractGroupId(shareIds[0], tag);
            bool isOnlyOneFolder = GetFileDataContractIsOnlyOneFolder(uniqueIds);

            for (int i = 0; i < filePaths.Count; i++)
            {
                string parentId = GetShareContentParentId(folderShareIds[i]);

                var shareContentsData = new ShareContentsDataContract()
                {
                    ContentType = type,
                    PackageId = packageId,
                    ShareId = shareIds.GetElement(i).ToString(),
                    IsSending = isSending,
                    FileStatus = FileShareStatus.Connecting,
                    GroupId = groupId,
                    ParentId = parentId,
                    UniqueId = uniqueIds.GetElement(i),
                    NeedFolderProgress = GetFileDataContractNeedFolderProgress(relativeFilePaths[i], isOnlyOneFolder, parentId),
                    FileInfoData = GetFileDataContractInfoData(type, isSending,
                        filePaths.GetElement(i),
                        fileSizes.GetElement(i),
                        relativeFilePaths.GetElement(i),
                        dropFolderPaths.GetElement(i),
                        ivStrings.GetElement(i))
                };
                // Only sending drops carry the drop point; received drop entries keep the default.
                if (type == DropFileContentType && isSending == true)
                {
                    shareContentsData.LastMousePoint = dropPoint;
                }

                shareContentsList.Add(shareContentsData);
            }

            return shareContentsList;
        }

        /// <summary>
        /// A tag gives "Defer_" plus the tag, for example "x1" gives "Defer_x1". Without a tag, the
        /// stored group of the share id is used.
        /// </summary>
        private async Task<string> GetFileDataContractGroupId(Guid shareId, string tag)
        {
            if (string.IsNullOrEmpty(tag))
            {
                return await NotificationDataManager.Instance.GetGroupId(shareId);
            }

            return "Defer_" + tag;
        }

        /// <summary>
        /// True only when there is more than one unique id and all are equal. Example: [G, G, G]
        /// gives true, and [G] gives false.
        /// </summary>
        private bool GetFileDataContractIsOnlyOneFolder(List<Guid> uniqueIds)
        {
            return (uniqueIds.Count > 1 && uniqueIds.Distinct().Count() == 1);
        }

        /// <summary>
        /// Not one folder: files with a parent folder need folder progress. One folder: only files
        /// in a subfolder of it do.
        /// </summary>
        private bool GetFileDataContractNeedFolderProgress(string relativeFilePath, bool isOnlyOneFolder, string parentId)
        {
            if (isOnlyOneFolder == false)
            {
                return string.IsNullOrEmpty(parentId) == false;
            }

            return (GetSubFolderNameForOnlyOneFolder(relativeFilePath) != string.Empty);
        }

        /// <summary>
        /// The sender generates a new IV, and the receiver keeps the IV string sent by the peer.
        /// </summary>
        private FileDataContract GetFileDataContractInfoData(string type, bool isSending, string filePath, ulong fileSize, string relativeFilePath, string dropFolderPath, string ivString)
        {
            var info = new FileDataContract()
            {
                FileName = GetShareContentFileName(filePath),
                FileSize = (long)fileSize
            };
            if (relativeFilePath != null)
            {
                info.RelativeFilePath = relativeFilePath;
            }
            info.FilePath = GetFileInfoDataFilePath(type, isSending, filePath, relativeFilePath, dropFolderPath);

            if (isSending)
            {
                info.GenerateIvString();
            }
            else
            {
                info.IvString = ivString;
            }

            return info;
        }

        /// <summary>
        /// The sender keeps its own path. The receiver combines the relative path with the drop
        /// folder (for DROP with a path) or the incoming folder. The full result must start with
        /// that base plus a separator, compared case-insensitively, or InvalidDataException is
        /// thrown. Example: Sub\x.txt is accepted; ..\x.txt and rooted paths are rejected.
        /// </summary>
        private string GetFileInfoDataFilePath(string type, bool isSending, string filePath, string relativeFilePath, string dropFolderPath)
        {
            if (isSending)
            {
                return filePath;
            }
            else
            {
                string baseFolder = (type == DropFileContentType && !string.IsNullOrEmpty(dropFolderPath))
                    ? dropFolderPath
                    : FlowFolders.IncomingFolder;
                string combinedPath = Path.Combine(baseFolder, relativeFilePath);
                string basePath = Path.GetFullPath(baseFolder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                if (!Path.GetFullPath(combinedPath).StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
                {
                    throw new InvalidDataException("Relative file path is outside the target folder.");
                }
                return combinedPath;
            }
        }

        /// <summary>
        /// Keeps the part after the last '\'. Example: C:\a\b.txt gives b.txt, and a name without
        /// '\' is returned as it is.
        /// </summary>
        private string GetShareContentFileName(string fileName)
        {
            string[] parts = fileName.Split('\\');
            if (parts != null)
            {
                if (parts.Count() > 0)
                {
                    fileName = parts.Last();
                }
            }

            return fileName;
        }

        private bool IsFolderTransferByGuid(Guid folderShareId)
        {
            return folderShareId != Guid.Empty;
        }

        /// <summary>
        /// An empty Guid means no folder and gives an empty parent id.
        /// </summary>
        private string GetShareContentParentId(Guid folderShareId)
        {
            return IsFolderTransferByGuid(folderShareId) ? folderShareId.ToString() : string.Empty;
        }
    }
}
