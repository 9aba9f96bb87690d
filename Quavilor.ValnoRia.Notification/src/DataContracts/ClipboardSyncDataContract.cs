/*
 * Carries clipboard content for the clipboardSyncData section of a message body. The three
 * constructors fill in different subsets of the members, so a receiver must expect ClipData and
 * FileList to be null.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Quavilor.ValnoRia.Notification.DataContracts
{
    [DataContract]
    public class ClipboardSyncDataContract
    {
        /// <summary>
        /// Builds a sync request: Type is forced to 0 and only IsSync is set, so ClipData and
        /// FileList stay null.
        /// </summary>
        public ClipboardSyncDataContract(bool isSync)
        {
            this.Type = 0;
            this.IsSync = isSync;
        }

        /// <summary>
        /// Text-only form, in which FileList stays null; the caller's type value is stored
        /// unchecked.
        /// </summary>
        public ClipboardSyncDataContract(int type, string clipData)
        {
            this.Type = type;
            this.ClipData = clipData;
        }

        /// <summary>
        /// Full form with both text and files; the list is stored as given and is not copied.
        /// </summary>
        public ClipboardSyncDataContract(int type, string clipData, List<FileDataContract> fileList)
        {
            this.Type = type;
            this.ClipData = clipData;
            this.FileList = fileList;
        }

        [DataMember(Name = "isSync")]
        public bool IsSync { get; set; }

        [DataMember(Name = "type")]
        /* 0 : Sync Request, 1 : Text Only, 2 : Files, 3 : Text+Files */
        public int Type { get; set; }

        [DataMember(Name = "clipData")]
        public string ClipData { get; set; }

        [DataMember(Name = "fileList")]
        public List<FileDataContract> FileList { get; set; }
    }
}
