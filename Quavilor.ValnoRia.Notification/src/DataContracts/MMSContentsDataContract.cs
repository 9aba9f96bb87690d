/*
 * Describes one MMS part: its content string, MIME type, file name and a hash code.
 */
using System.Runtime.Serialization;

namespace Quavilor.ValnoRia.Notification.DataContracts
{
    [DataContract]
    public class MMSContentsDataContract
    {
        [DataMember(Name = "mContentsString")]
        public string String { get; set; }

        [DataMember(Name = "mContentsType")]
        public string Type { get; set; }

        [DataMember(Name = "mContentsFileName")]
        public string FileName { get; set; }

        /// <summary>
        /// MMSParser puts this value into the local file name and, when String is empty, searches
        /// the local folder for a file whose name contains it.
        /// </summary>
        [DataMember(Name = "mContentsHashCode")]
        public int HashCode { get; set; }
    }
}
