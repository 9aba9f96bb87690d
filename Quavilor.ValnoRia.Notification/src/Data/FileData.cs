/*
 * Stores one shared file as a SQLite row, tied to its parent NotificationData by a foreign key and
 * loaded with it through a cascading read. GetFileData builds a new row from transfer details and
 * picks the folder that received files go to. The parent share id can be set directly or taken
 * from the loaded parent.
 */
using System;
using Quavilor.Data.SQLite.Extensions.Attributes;
using SQLite.Net.Attributes;

namespace Quavilor.ValnoRia.Notification.Data
{
    public class FileData
    {
        /// <summary>
        /// The backing field defaults to Connecting, so a row built with the parameterless
        /// constructor starts in that status.
        /// </summary>
        private FileShareStatus fileTransferStatus = FileShareStatus.Connecting;

        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        [ForeignKey(typeof(NotificationData))]
        public Guid NotificationDataId { get; set; }

        [ManyToOne(CascadeOperations = CascadeOperation.CascadeRead)]
        public NotificationData ParentData { get; set; }

        /// <summary>
        /// Kept as a decimal string. GetFileData turns a ulong such as 1048576 into "1048576".
        /// </summary>
        public string FileSize { get; set; }

        public string ShareID { get; set; }

        public string FilePath { get; set; }

        public string RelativeFilePath { get; set; }

        public string FileToken { get; set; }

        public Guid FolderId { get; set; }

        public Guid UniqueId { get; set; }

        public string ReceivedFolderPath { get; set; }

        public string CompletedFileSize { get; set; }

        public bool IsRemovedFile { get; set; }

        public string ParentShareId { get; set; }

        [NotNull]
        public FileShareStatus FileTransferStatus
        {
            get { return fileTransferStatus; }
            set { fileTransferStatus = value; }
        }

        public static FileData GetFileData(string filePath, ulong fileSize, string shareId, string relativeFilePath, string fileToken, Guid uniqueId, Guid folderId, bool isMine = false, string dropFolderPath = "")
        {
            FileData fileDataContract = new FileData
            {
                FileSize = fileSize.ToString(),
                FilePath = filePath,
                RelativeFilePath = relativeFilePath,
                FileToken = fileToken,
                ShareID = shareId,
                FolderId = folderId,
                UniqueId = uniqueId,
                FileTransferStatus = FileShareStatus.Connecting
            };

            // Files this side sends get no ReceivedFolderPath at all.
            if(isMine)
                return fileDataContract;

            // A drop folder passed by the caller wins over the configured incoming folder. When
            // both are empty the path stays null.
            if(!string.IsNullOrEmpty(dropFolderPath))
                fileDataContract.ReceivedFolderPath = dropFolderPath;
            else if (!string.IsNullOrEmpty(Configuration.FlowFolders.IncomingFolder))
                fileDataContract.ReceivedFolderPath = Configuration.FlowFolders.IncomingFolder;

            return fileDataContract;
        }

        public FileData() { }

        public FileData SetParentShareId(string shareId)
        {
            ParentShareId = shareId;
            return this;
        }

        /// <summary>
        /// An id set through SetParentShareId wins. Otherwise the loaded parent's ShareID is used,
        /// and null comes back when no parent is loaded.
        /// </summary>
        public string GetParentShareId()
        {
            if (!string.IsNullOrEmpty(ParentShareId))
            {
                return ParentShareId;
            }

            return ParentData?.ShareID;
        }
    }
}
