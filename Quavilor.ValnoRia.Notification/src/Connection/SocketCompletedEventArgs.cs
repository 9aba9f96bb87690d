/*
 * Carries the result of a socket transfer to handlers in two groups of properties, one for
 * file-transfer outcomes and one for clipboard data. The full constructor fills only the
 * file-transfer group. The clipboard properties are set afterwards through their setters, and the
 * parameterless constructor leaves every property at its default.
 */
using Quavilor.ValnoRia.Notification.Data;
using Quavilor.ValnoRia.Notification.DataContracts;
using Quavilor.ValnoRia.Notification.Managers;
using System.Collections.Generic;
using Windows.Foundation;

namespace Quavilor.ValnoRia.Notification.Connection
{
    public class SocketCompletedEventArgs
    {
        public SocketCompletedEventArgs() { }

        /// <summary>
        /// Assigns each argument as given, without null checks. The list is a reference type, so
        /// ShareContents is the caller's own list instance.
        /// </summary>
        public SocketCompletedEventArgs(string groupId, List<ShareContentsDataContract> shareContents, string lastFileShareId, FileShareStatus lastFileShareStatus, int remoteRemainCount, FileShareFailedReason failedReason)
        {
            GroupId = groupId;
            ShareContents = shareContents;
            LastFileShareId = lastFileShareId;
            LastFileShareStatus = lastFileShareStatus;
            RemoteRemainCount = remoteRemainCount;
            FailedReason = failedReason;
        }

        //File transfer event data
        public string GroupId { get; set; }

        public List<ShareContentsDataContract> ShareContents { get; set; }

        public string LastFileShareId { get; set; }

        public FileShareStatus LastFileShareStatus { get; set; }

        /// <summary>
        /// Passed through unchanged; nothing here checks its range.
        /// </summary>
        public int RemoteRemainCount { get; set; }

        public FileShareFailedReason FailedReason { get; set; }


        //Clip event data
        public List<FileDataContract> FileList { get; set; }

        public string ClipboardStrings { get; set; }

        public ClipboardType ClipboardShareType { get; set; }
    }
}
