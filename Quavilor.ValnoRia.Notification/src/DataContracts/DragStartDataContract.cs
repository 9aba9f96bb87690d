/*
 * Describes a drag start from the other side: the dragged files as FileDataContract entries plus a
 * thumbnail string.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Quavilor.ValnoRia.Notification.DataContracts
{
    [DataContract]
    public class DragStartDataContract
    {
        [DataMember(Name = "fileList")]
        public List<FileDataContract> FileList { get; set; }

        [DataMember(Name = "thumbnail")]
        public string Thumbnail { get; set; }
    }
}
