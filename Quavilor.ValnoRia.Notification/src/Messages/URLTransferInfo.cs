namespace Quavilor.ValnoRia.Notification.Messages
{
    using System.Runtime.Serialization;

    /// <summary>
    /// Manage message for URL transfer
    /// </summary>
    public class URLTransferInfo
    {
        /// <summary>
        ///  Gets or sets title to show
        /// </summary>
        [DataMember(Name = "Title")]
        public string Title { get; set; }

        /// <summary>
        ///  Gets or sets web page URL
        /// </summary>
        [DataMember(Name = "Body")]
        public string Body { get; set; }

        /// <summary>
        ///  Gets or sets protocol version of PC app
        /// </summary>
        [DataMember(Name = "VERSION")]
        public int ProtocolVersion { get; set; }
    }
}
