/*
 * Turns socket progress reports into state and notification updates. Each report is queued on
 * progressQueue, which is created with a count of 1, before ProcessSocketProgressChanged handles
 * it. Handling first updates the matching inProgressFileList entry and drops reports for unknown
 * or already failed files. Stored notification data is written only at start, end or finished
 * points. Surviving reports go to the office insert check and are re-raised as
 * FileTransferProgressChanged.
 */
using Quavilor.Foundation.Diagnostics;
using Quavilor.ValnoRia.Notification.Connection;
using Quavilor.ValnoRia.Notification.Data;
using Quavilor.ValnoRia.Notification.DataContracts;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading.Tasks;

namespace Quavilor.ValnoRia.Notification.Managers
{
    public partial class ShareManager
    {
        public event EventHandler<SocketProgressChangedEventArgs> FileTransferProgressChanged;

        private async Task WaitAndProcessSocketProgressChanged(object sender, SocketProgressChangedEventArgs e)
        {
            await progressQueue.Enqueue(async () => await ProcessSocketProgressChanged(sender, e));

        }

        /// <summary>
        /// The entry is updated before the checks. A report that carries a failed status therefore
        /// sets IsFailed first and is then dropped, so listeners never get that report through this
        /// path.
        /// </summary>
        private async Task ProcessSocketProgressChanged(object sender, SocketProgressChangedEventArgs e)
        {
            if (e.FileProgressData == null)
            {
                return;
            }

            var status = (FileShareStatus)e.FileProgressData.Status;

            UpdateInProgressFileList(
                    e.FileProgressData.Id,
                    status,
                    e.FileProgressData.Percent,
                    e.FileProgressData.CompletedBytes);

            // Reports for share ids not in inProgressFileList, for example after StopFileTransfer
            // took the list, are logged and dropped.
            if (inProgressFileList?.FirstOrDefault(x => x.ShareId == e.FileProgressData.Id) == null)
            { 
                LogManager.Instance.Write("No progressingData");
                return;
            }

            if (inProgressFileList.FirstOrDefault(x => x.ShareId == e.FileProgressData.Id).IsFailed == true)
            {
                LogManager.Instance.Write("Already changed to failed");
                return;
            }

            // A report without a package id belongs to a file shared on its own.
            if (string.IsNullOrEmpty(e.PackageProgressData?.Id))
            {
                UpdateSingleFileProgressStatus(e);
            }
            else
            {
                UpdateMultiFileProgressStatus(e);
            }

            InsertFileInOffice(e);

            // The sender of the socket event is passed through, so listeners see the socket
            // controller as the source.
            FileTransferProgressChanged?.Invoke(sender, e);
        }

        /// <summary>
        /// Stored progress is written only at 0 and 100 percent. The percents in between only reach
        /// the log.
        /// </summary>
        private void UpdateSingleFileProgressStatus(SocketProgressChangedEventArgs e)
        {
            var status = (FileShareStatus)e.FileProgressData.Status;

            if (NeedUpdateFileStatusInDB(e) == true)
            {
                NotificationDataManager.Instance.UpdateFileTransferProgress(
                    e.FileProgressData.Id, status, e.FileProgressData.CompletedBytes, e.GroupId, false);
            }

            LogManager.Instance.Write(
                string.Format("File name : {0}, Status : {1}, ", e.FileName, status) +
                string.Format("Percent : {0}({1}/{2})", string.Format("{0}%", e.FileProgressData.Percent),
                e.FileProgressData.CompletedBytes, e.FileProgressData.TotalBytes));
        }

        /// <summary>
        /// Package progress is stored together with the whole InProgressFileList, so sibling file
        /// states are written in the same call.
        /// </summary>
        private void UpdateMultiFileProgressStatus(SocketProgressChangedEventArgs e)
        {
            var status = (FileShareStatus)e.FileProgressData.Status;
            var packageStatus = (FileShareStatus)e.PackageProgressData.Status;

            if (NeedUpdateMultiFileStatusInDB(e) == true)
            {
                NotificationDataManager.Instance.UpdatePackageAndFilesTransferProgress(e.PackageProgressData.Id, packageStatus, e.PackageProgressData.CompletedBytes, InProgressFileList);
            }

            LogManager.Instance.Write(
                string.Format("Multi File Transfer - Status : {0}, ", packageStatus) +
                string.Format("Percent : {0}({1}/{2})", string.Format("{0}%", e.PackageProgressData.Percent),
                e.PackageProgressData.CompletedBytes, e.PackageProgressData.TotalBytes) +
                string.Format(" | File name : {0}, Status : {1}, ", e.FileName, status) +
                string.Format("Percent : {0}({1}/{2})", string.Format("{0}%", e.FileProgressData.Percent),
                e.FileProgressData.CompletedBytes, e.FileProgressData.TotalBytes));
        }

        private bool NeedUpdateFileStatusInDB(SocketProgressChangedEventArgs e)
        {
            return (e.FileProgressData.Percent == 0 || e.FileProgressData.Percent == 100);
        }

        /// <summary>
        /// Returns false when either part of the report is missing, or when the report carries a
        /// start or completed command flag, which SendSocketTransferMessage handles. Otherwise it
        /// returns true at 100 percent of the file or the package, or when either status is
        /// finished. Example: package at 40 percent with the file at 100 gives true.
        /// </summary>
        private bool NeedUpdateMultiFileStatusInDB(SocketProgressChangedEventArgs e)
        {
            if (e.PackageProgressData == null || e.FileProgressData == null)
            {
                return false;
            }

            if (e.NeedToSendStartCommand || e.NeedToSendCompletedCommand)
            {
                return false;
            }

            if (e.PackageProgressData.Percent == 100 || e.FileProgressData.Percent == 100)
            {
                return true;
            }

            if (((FileShareStatus)e.PackageProgressData.Status).IsFinished())
            {
                return true;
            }

            if (((FileShareStatus)e.FileProgressData.Status).IsFinished())
            {
                return true;
            }

            return false;
        }
    }
}
