/*
 * Describes one shared item, file or text, with ids that link it to its share and parent plus the
 * last mouse point. The members without a DataMember attribute track local send progress and
 * status and are not serialized.
 */
using System;
using System.Runtime.Serialization;
using Windows.Foundation;

using Quavilor.ValnoRia.Notification.Data;

namespace Quavilor.ValnoRia.Notification.DataContracts
{
    [DataContract]
    public class ShareContentsDataContract
    {
        /// <summary>
        /// Sets IsSyncContents to false, the same value a new bool already has.
        /// </summary>
        public ShareContentsDataContract()
        {
            this.IsSyncContents = false;
        }

        [DataMember(Name = "contentType")]
        public string ContentType { get; set; }

        [DataMember(Name = "fileInfoData")]
        public FileDataContract FileInfoData { get; set; }

        [DataMember(Name = "textInfoData")]
        public TextDataContract TextInfoData { get; set; }

        [DataMember(Name = "isSyncContents")]
        public bool IsSyncContents { get; set; }

        [DataMember(Name = "shareId")]
        public string ShareId { get; set; }

        [DataMember(Name = "parentId")]
        public string ParentId { get; set; }

        /// <summary>
        /// The mouse point is stored as a Windows.Foundation.Point.
        /// </summary>
        [DataMember(Name = "lastMousePoint")]
        public Point LastMousePoint { get; set; }

        /// <summary>
        /// From here down, the members have no DataMember attribute and stay local; they hold
        /// sending state, grouping, completion, failure and percent progress.
        /// </summary>
        public bool IsSending { get; set; }
        public string GroupId { get; set; }
        public bool IsFinished { get; set; }
        public FileShareStatus FileStatus { get; set; }
        public Guid UniqueId { get; set; }
        public bool IsFailed { get; set; }
        public int Percent { get; set; }

        /// <summary>
        /// PackageId and NeedFolderProgress group items for progress reporting, and
        /// completedFileBytes counts the bytes already done; none of them are sent.
        /// </summary>
        public Guid PackageId { get; set; }
        public bool NeedFolderProgress { get; set; }
        public long completedFileBytes { get; set; }
    }
}
