namespace Quavilor.ValnoRia.Notification.Messages
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.Serialization;
    using Quavilor.ValnoRia.Version;
    using Windows.Foundation;
    using static Quavilor.ValnoRia.Version.FlowVersion;

    /// <summary>
    /// Manage message for file transfer
    /// </summary>
    [DataContract]
    public sealed class FileTransferInfo
    {
        /// <summary>
        /// Lists start empty so a freshly built instance serializes as empty lists, not nulls.
        /// </summary>
        public FileTransferInfo()
        {
            IsSending = false;
            UniqueIds = new List<Guid>();
            FileNames = new List<string>();
            FileSizes = new List<ulong>();
            FileGuids = new List<Guid>();
            FolderGuids = new List<Guid>();
            FileTokens = new List<string>();
            DropFolderPaths = new List<string>();
            RelativeFilePaths = new List<string>();
            IvStrings = new List<string>();
            IsOnlyForUIUpdate = false;
            // Guid.Empty stands for no package until a sender assigns one.
            PackageId = Guid.Empty;
        }

        /// <summary>
        /// Gets or sets Guids of file transfer
        /// </summary>
        [DataMember(Name = "UniqueId")]
        public List<Guid> UniqueIds { get; set; }

        /// <summary>
        ///  Gets or sets time stamps at sending device
        /// </summary>
        [DataMember(Name = "CreatedTicks")]
        public string CreatedTicks { get; set; }

        /// <summary>
        ///  Gets or sets names of file transfer
        /// </summary>
        [DataMember(Name = "FileNames")]
        public List<string> FileNames { get; set; }

        /// <summary>
        ///  Gets or sets sizes of file transfer
        /// </summary>
        [DataMember(Name = "FileSizes")]
        public List<ulong> FileSizes { get; set; }

        /// <summary>
        ///  Gets or sets Guids of file transfer
        /// </summary>
        [DataMember(Name = "FileGuids")]
        public List<Guid> FileGuids { get; set; }

        /// <summary>
        ///  Gets or sets Guids of folder transfer
        /// </summary>
        [DataMember(Name = "FolderGuids")]
        public List<Guid> FolderGuids { get; set; }

        /// <summary>
        ///  Gets or sets Tokens of file transfer stream
        /// </summary>
        [DataMember(Name = "FileTokens")]
        public List<string> FileTokens { get; set; }

        /// <summary>
        ///  Gets or sets directions of file transfer
        /// </summary>
        [DataMember(Name = "IsSending")]
        public bool IsSending { get; set; }

        /// <summary>
        ///  Gets or sets protocol version of PC app
        /// </summary>
        [DataMember(Name = "VERSION")]
        public int ProtocolVersion { get; set; }

        /// <summary>
        ///  Gets or sets mac addresses of file transfer network stream
        /// </summary>
        [DataMember(Name = "MacAddress")]
        public string MacAddress { get; set; }

        /// <summary>
        ///  Gets or sets relative path of file transfer in android for creating folder
        /// </summary>
        [DataMember(Name = "RelativeFilePaths")]
        public List<string> RelativeFilePaths { get; set; }

        /// <summary>
        ///  Gets or sets relative path of folder transfer in android for creating folder
        /// </summary>
        [DataMember(Name = "DropFolderPaths")]
        public List<string> DropFolderPaths { get; set; }

        /// <summary>
        ///  Gets or sets drop point position of file transfer in canvas
        /// </summary>
        [DataMember(Name = "DropPoint")]
        public Point DropPoint { get; set; }

        /// <summary>
        ///  Gets or sets is only for UI update
        /// </summary>
        [DataMember(Name = "IsOnlyForUIUpdate")]
        public bool IsOnlyForUIUpdate { get; set; }

        /// <summary>
        ///  Gets or sets may PC app ignore filter
        /// </summary>
        [DataMember(Name = "AddItemByForce")]
        public bool AddItemByForce { get; set; }

        /// <summary>
        /// Gets or sets Guid of this file transfer package
        /// </summary>
        [DataMember(Name = "PackageId")]
        public Guid PackageId { get; set; }

        /// <summary>
        ///  Gets or sets initialization vector for encryption
        /// </summary>
        [DataMember(Name = "IvStrings")]
        public List<string> IvStrings { get; set; }

        /// <summary>
        /// Convert message from android to info for file transfer
        /// </summary>
        /// <param name="message">File transfer message from android</param>
        /// <returns>info object</returns>
        public static FileTransferInfo FromFileMessage(FileMessage message)
        {
            // Only FileNames and FileSizes are read without '?.', so a message with either one
            // null throws ArgumentNullException from ToList; the other lists stay null when the
            // message omits them, replacing the empty defaults set by the constructor.
            var info = new FileTransferInfo
            {
                UniqueIds = message.UniqueIds?.ToList(),
                CreatedTicks = message.CreatedTicks,
                FileNames = message.FileNames.ToList(),
                FileSizes = message.FileSizes.ToList(),
                FileGuids = message.FileGuids?.ToList(),
                FolderGuids = message.FolderGuids?.ToList(),
                FileTokens = message.FileTokens?.ToList(),
                RelativeFilePaths = message.RelativeFilePaths?.ToList(),
                DropFolderPaths = message.DropFolderPaths?.ToList(),
                IsSending = message.IsSending,
                DropPoint = message.DropPoint,
                IsOnlyForUIUpdate = message.IsOnlyForUIUpdate,
                AddItemByForce = message.AddItemByForce,
                PackageId = message.PackageId,
                IvStrings = message.IvStrings?.ToList(),
                ProtocolVersion = NotificationVersion.Create().GetPCVersion()
            }; 

            return info;
        }
    }
}
