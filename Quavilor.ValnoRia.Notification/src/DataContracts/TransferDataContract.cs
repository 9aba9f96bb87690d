/*
 * Describes one message as a content type, a title, a body, three flags and a list of file
 * entries, each serialized under its DataMember name rather than its property name.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Quavilor.ValnoRia.Notification.DataContracts
{
    [DataContract]
    public class TransferDataContract
    {
        [DataMember(Name = "contentType")]
        public string ContentType { get; set; }

        [DataMember(Name = "title")]
        public string Title { get; set; }

        [DataMember(Name = "body")]
        public string Body { get; set; }

        [DataMember(Name = "isDefered")]
        public bool IsDefered { get; set; }

        [DataMember(Name = "isAutomationTest")]
        public bool IsAutomationTest { get; set; }

        [DataMember(Name = "needConnection")]
        public bool NeedConnection { get; set; }

        /// <summary>
        /// Keyed "fileDatas"; when the input lacks that key, the list stays null.
        /// </summary>
        [DataMember(Name = "fileDatas")]
        public List<FileDataContract> FileInformations { get; set; }
    }
}
