namespace Quavilor.ValnoRia.Notification.Messages
{
    using System.Runtime.Serialization;

    /// <summary>
    /// Manage message for logging of file transfer 
    /// </summary>
    [DataContract]
    public sealed class FileTransferResult
    {
        /// <summary>
        /// Gets or sets total transfer size
        /// </summary>
        [DataMember(Name = "TotalSize")]
        public ulong TotalSize { get; set; }

        /// <summary>
        /// Gets or sets time to connect peer
        /// </summary>
        [DataMember(Name = "ConnectionTime")]
        public double ConnectionTime { get; set; }

        /// <summary>
        /// Gets or sets time to transfer
        /// </summary>
        [DataMember(Name = "TransferTime")]
        public double TransferTime { get; set; }

        /// <summary>
        /// Gets or sets id of android
        /// </summary>
        [DataMember(Name = "Id")]
        public long Id { get; set; }

        /// <summary>
        /// Gets or sets retry count of connection
        /// </summary>
        [DataMember(Name = "RetryCount")]
        public long RetryCount { get; set; }

        /// <summary>
        /// Gets or sets status 
        /// </summary>
        [DataMember(Name = "Status")]
        public string Status { get; set; }

        /// <summary>
        /// Gets or sets status descriptions
        /// </summary>
        [DataMember(Name = "Description")]
        public string Description { get; set; }
    }
}
