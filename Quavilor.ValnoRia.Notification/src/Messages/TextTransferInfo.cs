namespace Quavilor.ValnoRia.Notification.Messages
{
    using System.Runtime.Serialization;

    /// <summary>
    /// Manage message for TEXT transfer
    /// </summary>
    [DataContract]
    public sealed class TextTransferInfo
    {
        /// <summary>
        ///  Gets or sets title to show
        /// </summary>
        [DataMember(Name = "Title")]
        public string Title { get; set; }

        /// <summary>
        ///  Gets or sets body to show
        /// </summary>
        [DataMember(Name = "Body")]
        public string Body { get; set; }

        /// <summary>
        /// Gets or sets protocol version of PC app
        /// </summary>
        [DataMember(Name = "VERSION")]
        public int ProtocolVersion { get; set; }
    }
}
