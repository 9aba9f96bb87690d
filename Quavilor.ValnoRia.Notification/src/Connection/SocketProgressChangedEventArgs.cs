/*
 * A serializable progress message for one transfer, built around file progress data and extended
 * through chained setters that each return the same instance. Every progress object passed in goes
 * through FileTransferProgressData.Create rather than being stored as given. Package and folder
 * data also get SetPercent applied. The static factories build result-only messages that carry no
 * file name or path and report the file level as one completed byte out of one.
 */
using Quavilor.ValnoRia.Notification.Data;
using System.Runtime.Serialization;

namespace Quavilor.ValnoRia.Notification.Connection
{
    [DataContract]
    public class SocketProgressChangedEventArgs
    {
        /// <summary>
        /// Stays "FILE" unless SetContentType replaces it.
        /// </summary>
        [DataMember]
        public string ContentType { get; set; } = "FILE";

        public SocketProgressChangedEventArgs(string fileName, string filePath, string groupId, FileTransferProgressData fileProgressData)
        {
            FileName = fileName;
            FilePath = filePath;
            GroupId = groupId;
            // Only file data is set at construction. Package and folder data stay null unless
            // their setters are called.
            FileProgressData = FileTransferProgressData.Create(fileProgressData);
        }

        public SocketProgressChangedEventArgs SetContentType(string contentType)
        {
            ContentType = contentType;

            return this;
        }

        public SocketProgressChangedEventArgs SetOffset(long offset)
        {
            Offset = offset;

            return this;
        }

        public SocketProgressChangedEventArgs SetNeedToSendStartCommand(bool needToSendStartCommand)
        {
            NeedToSendStartCommand = needToSendStartCommand;

            return this;
        }

        public SocketProgressChangedEventArgs SetNeedToSendCompletedCommand(bool needToSendCompletedCommand)
        {
            NeedToSendCompletedCommand = needToSendCompletedCommand;

            return this;
        }

        public SocketProgressChangedEventArgs SetPackageProgressData(FileTransferProgressData packageData)
        {
            PackageProgressData = FileTransferProgressData.Create(packageData);
            // SetPercent runs here for package data and in SetFolderProgressData for folder data,
            // but the constructor does not run it for file data.
            PackageProgressData.SetPercent();

            return this;
        }

        public SocketProgressChangedEventArgs SetFolderProgressData(FileTransferProgressData folderData)
        {
            FolderProgressData = FileTransferProgressData.Create(folderData);
            FolderProgressData.SetPercent();

            return this;
        }

        public static SocketProgressChangedEventArgs CreateReceiveResultArgs(string groupId, string shareId, FileShareStatus fileShareStatus)
        {
            // Total and completed bytes are both 1, so the file level reads as complete while
            // Status carries the result.
            FileTransferProgressData fileProgressData = new FileTransferProgressData()
            {
                Id = shareId,
                Status = (int)fileShareStatus,
                TotalBytes = 1,
                CompletedBytes = 1,
            };

            return new SocketProgressChangedEventArgs(string.Empty, string.Empty, groupId, fileProgressData);
        }

        /// <summary>
        /// Builds the same shape of message as CreateReceiveResultArgs; only the factory name
        /// differs.
        /// </summary>
        public static SocketProgressChangedEventArgs CreateContinueFileTransferArgs(string groupId, string shareId, FileShareStatus fileShareStatus)
        {
            FileTransferProgressData fileProgressData = new FileTransferProgressData()
            {
                Id = shareId,
                Status = (int)fileShareStatus,
                TotalBytes = 1,
                CompletedBytes = 1,
            };

            return new SocketProgressChangedEventArgs(string.Empty, string.Empty, groupId, fileProgressData);
        }

        public static SocketProgressChangedEventArgs CreateContinuePackageTransferArgs(string groupId, string packageId, FileShareStatus packageShareStatus, string fileShareId, FileShareStatus fileShareStatus)
        {
            FileTransferProgressData fileProgressData = new FileTransferProgressData()
            {
                Id = fileShareId,
                Status = (int)fileShareStatus,
                TotalBytes = 1,
                CompletedBytes = 1,
            };

            // Package byte counts are set to -1 instead of real sizes, and SetPercent in
            // SetPackageProgressData then runs on these values.
            FileTransferProgressData packageProgressData = new FileTransferProgressData()
            {
                Id = packageId,
                Status = (int)packageShareStatus,
                TotalBytes = -1,
                CompletedBytes = -1,
            };

            SocketProgressChangedEventArgs socketProgressChangedEventArgs = new SocketProgressChangedEventArgs(string.Empty, string.Empty, groupId, fileProgressData);
            socketProgressChangedEventArgs.SetPackageProgressData(packageProgressData);

            return socketProgressChangedEventArgs;
        }

        [DataMember]
        public string FileName { get; set; }

        [DataMember]
        public string FilePath { get; set; }

        [DataMember]
        public string GroupId { get; set; }

        [DataMember]
        public bool NeedToSendStartCommand { get; set; }

        [DataMember]
        public bool NeedToSendCompletedCommand { get; set; }

        /// <summary>
        /// Stays 0 unless SetOffset is called.
        /// </summary>
        [DataMember]
        public long Offset { get; set; }

        [DataMember]
        public FileTransferProgressData FileProgressData { get; set; }

        [DataMember]
        public FileTransferProgressData PackageProgressData { get; set; }

        [DataMember]
        public FileTransferProgressData FolderProgressData { get; set; }
    }
}
