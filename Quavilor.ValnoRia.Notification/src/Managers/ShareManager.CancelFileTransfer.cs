/*
 * Cancels running file transfers, either all at once or by one share id that may name a single
 * file, a multi-file package or a folder. CancelFileTransfer first reads the static ShareStatus:
 * Failed ends the call, and None means no batch has been readied, so it can only send a stop
 * command or fail a share start recorded earlier. Otherwise an empty id list goes to
 * CancelAllFileTransfer. A non-empty list goes through CancelFiles, which chooses a file, package
 * or folder path from inProgressFileList and from whether the peer's notification version is 13.0
 * or higher. Those paths mark entries failed, update stored notification data, send share stop
 * commands and may close the socket; CancelAndStopFileTransferIfAlreadyFinished then stops the
 * whole transfer once nothing unfailed is left.
 */
using Quavilor.Collections.Generic;
using Quavilor.Foundation.Diagnostics;
using Quavilor.ValnoRia.Notification.Configuration;
using Quavilor.ValnoRia.Notification.Connection;
using Quavilor.ValnoRia.Notification.Data;
using Quavilor.ValnoRia.Notification.DataContracts;
using Quavilor.ValnoRia.Notification.Sender;
using Quavilor.ValnoRia.Settings;
using Quavilor.ValnoRia.Version;
using Quavilor.Strings;
using Quavilor.Storage;
using Quavilor.Threading;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Quavilor.ValnoRia.Notification.Managers
{
    public partial class ShareManager
    {
        /// <summary>
        /// isSending tells whether this side is the sender, which decides whether stop commands go
        /// to the peer. forceShareStopCommand only matters while nothing has started. Only the
        /// first id of shareIds is used. Exceptions raised after the status checks are logged and
        /// swallowed, so callers never see a failure from this method.
        /// </summary>
        public async Task CancelFileTransfer(List<string> shareIds, bool isSending = true, bool forceShareStopCommand = false)
        {
            LogManager.Instance.Write("(+)");

            // Failed is the end state of this session, so a repeated cancel has nothing left to
            // do.
            if (ShareStatus == ShareStatus.Failed)
            {
                LogManager.Instance.Write("Already to Failed");
                return;
            }
            // ReadyToStartFileTransfer is what moves None to Started, so None here means no batch
            // has been readied on this side yet.
            if(ShareStatus == ShareStatus.None)
            {
                LogManager.Instance.Write("File sharing is not started yet");

                if (forceShareStopCommand == true)
                {
                    // The empty share id is the same one CancelAllFileTransfer sends, and
                    // RunShareStopCommand on the other side turns it into a stop of everything.
                    await FlowSessionManager.Instance.SendFlowMessage(new SendShareStopCommand(string.Empty));
                }

                // On the receiving side a share start may already be recorded by SaveFirstShareId
                // before its batch is readied. Failing the session here makes that later
                // ReadyToStartFileTransfer call see Failed and stop, instead of starting a
                // transfer the user has cancelled.
                if (isSending == false)
                {
                    CheckShareStartAndImmediatelyStop(shareIds);
                }

                return;
            }

            // A null or empty id list cancels the whole session.
            try
            {
                // Cancel(Close) the socket
                if (shareIds == null || shareIds.Any() == false) // Whole transfer is Stopped.
                {
                    await CancelAllFileTransfer(isSending);
                    return;
                }

                // Cancel files or folder(s)
                var isSocketClosed = await CancelFiles(shareIds, isSending);

                // CancelFiles reports whether it closed the socket itself, and the finish step
                // uses that to decide whether it still has to queue its own stop.
                await CancelAndStopFileTransferIfAlreadyFinished(isSocketClosed);
            }
            catch (Exception ex)
            {
                // Both the stack trace and the message are logged, and the exception goes no
                // further.
                LogManager.Instance.Write(ex.StackTrace);
                LogManager.Instance.Write(ex.Message);
            }
        }

        /// <summary>
        /// Acts only when recorded share start ids exist. With no ids, any recorded start fails the
        /// session. With ids, the session fails only when the first id is recorded, and that id is
        /// removed. Example: recorded {A}; shareIds [A] removes A and sets Failed; shareIds [B]
        /// changes nothing.
        /// </summary>
        private void CheckShareStartAndImmediatelyStop(List<string> shareIds)
        {
            if(HasAnyReceivedShareStartIds() == false)
            {
                return;
            }


            if (shareIds == null || shareIds.Any() == false) // Whole transfer is Stopped.
            {
                LogManager.Instance.Write("Set ShareStatus to Failed (Stopped all files)");
                ShareStatus = ShareStatus.Failed;
                return;
            }

            if (ContainsReceivedShareStartId(shareIds.FirstOrDefault()) == true)
            {
                RemoveReceivedShareStartId(shareIds.FirstOrDefault());

                LogManager.Instance.Write("Set ShareStatus to Failed");
                ShareStatus = ShareStatus.Failed;
            }
        }

        /// <summary>
        /// Resolves the first id in a fixed order: an exact file share id, then a package id, then
        /// a folder parent id. It returns false when the id is the empty Guid, when nothing is in
        /// progress, or when nothing matches. Guid.Parse throws on text that is not a Guid;
        /// CancelFileTransfer catches that. The result is true only when a cancel path closed the
        /// socket.
        /// </summary>
        private async Task<bool> CancelFiles(List<string> shareIds, bool isSending)
        {
            // Close
            string targetId = shareIds.FirstOrDefault();
            LogManager.Instance.Write(string.Format("targetId : {0}, isSending : {1}", targetId, isSending));

            // An empty Guid names no file, package or folder, so nothing is cancelled.
            if (Guid.Parse(targetId) == Guid.Empty)
            {
                return false;
            }

            if(inProgressFileList == null || inProgressFileList?.Any() == false)
            {
                return false;
            }

            // Peers at version 13.0 or higher take the package-wide path. Older peers take the
            // legacy path, which on the receiving side can cancel a single file of a package or
            // one folder on its own.
            bool isForMultiFileTransfer = Quavilor.ValnoRia.Version.VersionChecker.Instance.IsTargetDeviceNotificationVersionEqualOrHigherThanThisVersion(13.0);

            var targetFile = inProgressFileList.FirstOrDefault(f => f.ShareId == targetId);
            if (targetFile != null)
            {
                if(isForMultiFileTransfer == true)
                {
                    // The id matched one file directly. The callee still widens the cancel to the
                    // file's whole package when it belongs to one.
                    return await CancelFileOrMultiFiles(targetId, targetFile, isForMultiFileTransfer);
                }
                else
                {
                    return await CancelFileOrFolderForLegacy(targetId, targetFile, isSending);
                }
            }

            // Multi File transfer OR A folder transfer(parentid)
            var package = inProgressFileList.Where(ip => ip.PackageId.ToString() == targetId);
            // A package id matches every file of a multi-file transfer. They are all cancelled
            // together whatever the peer's version; the version only changes which stop commands
            // are sent.
            if (package != null && package.Any())
            {
                LogManager.Instance.Write(string.Format("Cancel Multi file package - count : {0}, multi transfer support(mobile) : {1}", package.Count(), isForMultiFileTransfer));
                return await CancelMultiFiles(targetId, package, isForMultiFileTransfer);
            }

            // A Folder transfer
            var folder = inProgressFileList.Where(ip => ip.ParentId == targetId);
            // The id is a folder's parent id. Only the first file of the folder is passed on, and
            // the callee widens the cancel to that file's package or folder.
            if (folder != null && folder.Any())
            {
                LogManager.Instance.Write(string.Format("Cancel Multi file package(Folder) {0}", folder.Count()));

                if (isForMultiFileTransfer == true)
                {
                    return await CancelFileOrMultiFiles(targetId, folder.FirstOrDefault(), isForMultiFileTransfer);
                }
                else
                {
                    return await CancelFileOrFolderForLegacy(targetId, folder.FirstOrDefault(), isSending);
                }
            }

            return false;
        }

        /// <summary>
        /// An empty PackageId means the file was shared alone, so only that file is cancelled.
        /// Otherwise every in-progress entry with the same PackageId is cancelled, and the package
        /// id becomes the target. Example: cancelling one file of a three-file package cancels all
        /// three.
        /// </summary>
        private async Task<bool> CancelFileOrMultiFiles(string targetId, ShareContentsDataContract targetFile, bool isForMultiFileTransfer)
        {
            if(inProgressFileList == null)
            {
                return false;
            }

            if (targetFile.PackageId == Guid.Empty) // only one file
            {
                LogManager.Instance.Write("Cancel only one File");
                return await CancelSingleFile(targetId, targetFile);
            }

            // Multi File transfer
            var package = inProgressFileList.Where((f) => f.PackageId == targetFile.PackageId);
            if(package == null || package.Any() == false)
            {
                return false;
            }
            LogManager.Instance.Write(string.Format("Cancel {0} file(s) of  Multi file package", package.Count()));

            return await CancelMultiFiles(targetFile.PackageId.ToString(), package, isForMultiFileTransfer);
        }

        /// <summary>
        /// A file at 100 percent is already done on the sender side and returns false. Otherwise
        /// the stored progress and the in-progress entry are marked failed for the file's
        /// direction. The socket is closed only while the file was transferring and the session is
        /// Sharing. A sending side also tells the peer to stop that share id. The result is true
        /// only when this call closed the socket.
        /// </summary>
        private async Task<bool> CancelSingleFile(string fileShareId, ShareContentsDataContract fileDataContract)
        {
            bool isSocketClosed = false;

            // The status is captured before UpdateInProgressFileList overwrites FileStatus with a
            // failed value. When fileDataContract is the same entry as in the list, the
            // transferring check below needs this earlier value.
            var status = fileDataContract.FileStatus;
            if (fileDataContract.Percent == 100)
            {
                LogManager.Instance.Write(string.Format("CANNOT CANCEL - 100% ({0})", fileDataContract.FileStatus));
                return false; // Finished in sender side 
            }

            // Close (Single File)
            NotificationDataManager.Instance.UpdateFileTransferProgress(
                fileShareId,
                fileDataContract.IsSending ? FileShareStatus.SendingFailed : FileShareStatus.ReceivingFailed,
                -1,
                "",
                true);

            UpdateInProgressFileList(fileShareId, fileDataContract.IsSending ? FileShareStatus.SendingFailed : FileShareStatus.ReceivingFailed);

            // Closing is queued on the socket controller. A file that was only waiting, or a
            // session outside Sharing, leaves the socket alone.
            if (status.IsTransferring() && ShareStatus == ShareStatus.Sharing && isSocketClosed == false)
            {
                await SocketController.Instance.QueueCloseConnection();
                isSocketClosed = true;
            }

            // Only the sender tells the peer. A receiver cancelling its own copy sends no stop
            // command here.
            if (fileDataContract.IsSending)
            {
                await FlowSessionManager.Instance.SendFlowMessage(new SendShareStopCommand(fileShareId));
            }

            return isSocketClosed;
        }

        /// <summary>
        /// Cancels the package and its files in stored data, then walks the files. Any transferring
        /// file means the socket must close, and each unfinished file (not succeeded and below 100
        /// percent) is marked failed. For sending files, legacy peers get a stop for each loose
        /// file and for the start of each new folder run. Newer peers get one stop naming the first
        /// unfinished sending file's folder, or the file itself when it has no folder. The result
        /// is true only when this call closed the socket.
        /// </summary>
        private async Task<bool> CancelMultiFiles(string packageId, IEnumerable<ShareContentsDataContract> files, bool isForMultiFilesTransfer = true)
        {
            if (files == null || files.Any() == false)
            {
                return false;
            }

            bool shouldSocketClose = false;
            // parentId holds the folder of the last legacy stop command, so consecutive files of
            // one folder don't each trigger a new folder stop.
            string parentId = string.Empty;
            ShareContentsDataContract firstFileDataForshareStopCommand = null;

            // The stored package and file records are cancelled before the in-memory entries are
            // walked.
            NotificationDataManager.Instance.CancelPackageAndFiles(packageId, true);
            foreach (var f in files) // inprogressFilelist
            {
                // This check runs before the finished-file filter, so a transferring file forces
                // the socket closed even at high percent.
                if (f.FileStatus.IsTransferring())
                {
                    shouldSocketClose = true;
                }
                // Succeeded files and files at 100 percent keep their status and get no stop
                // command.
                if (f.FileStatus.IsSucceed() == false && f.Percent != 100)
                {
                    UpdateInProgressFileList(f.ShareId, f.IsSending ? FileShareStatus.SendingFailed : FileShareStatus.ReceivingFailed);

                    if (f.IsSending)
                    {
                        if (isForMultiFilesTransfer == false) // Legacy
                        {
                            // A loose file in a legacy package is stopped by its own id. Resetting
                            // parentId makes the next folder file start a new folder stop.
                            if (string.IsNullOrEmpty(f.ParentId)) // Cancel Multi file(s)
                            {
                                parentId = string.Empty;
                                await FlowSessionManager.Instance.SendFlowMessage(new SendShareStopCommand(f.ShareId));
                                continue;
                            }

                            // Example: files a (no folder) and b (folder P), both unfinished and
                            // sending, give stops for a and then for P.
                            if (parentId != f.ParentId) // A Folder // Notify only one as shareId first of the folder
                            {
                                parentId = f.ParentId;
                                await FlowSessionManager.Instance.SendFlowMessage(new SendShareStopCommand(parentId));
                                continue;
                            }
                        }

                        if(firstFileDataForshareStopCommand == null)
                        {
                            firstFileDataForshareStopCommand = f;
                        }
                    }
                }
            }

            if (firstFileDataForshareStopCommand != null)
            {
                // The folder id is preferred so the peer stops the whole folder, not just one file
                // in it.
                string shareStopShareId = string.IsNullOrEmpty(firstFileDataForshareStopCommand.ParentId) == false ?
                                         firstFileDataForshareStopCommand.ParentId : firstFileDataForshareStopCommand.ShareId;
                await FlowSessionManager.Instance.SendFlowMessage(new SendShareStopCommand(shareStopShareId));
            }


            if (shouldSocketClose == false)
            {
                return false;
            }

            // The socket is only closed in the Sharing state. In any other state false is returned
            // even though files were transferring.
            if(ShareStatus != ShareStatus.Sharing)
            {
                LogManager.Instance.Write(string.Format("ShareStatus : {0}", ShareStatus));
                return false;
            }

            await SocketController.Instance.QueueCloseConnection();
            return true;
        }

        /// <summary>
        /// Used for peers below version 13.0. A sending side takes the same package-wide path as
        /// newer peers, but with legacy stop commands. A receiving side narrows the cancel: a lone
        /// file, one file of a package, or every in-progress file of the target's folder.
        /// </summary>
        private async Task<bool> CancelFileOrFolderForLegacy(string targetId, ShareContentsDataContract targetFile, bool isSending)
        {
            if (inProgressFileList == null)
            {
                return false;
            }

            if (isSending) // Same with version 13
            {
                // false makes CancelMultiFiles send per-file and per-folder stop commands.
                return await CancelFileOrMultiFiles(targetId, targetFile, false);
            }

            if (string.IsNullOrEmpty(targetFile.ParentId))
            {
                if (targetFile.PackageId == Guid.Empty) // only one file
                {
                    LogManager.Instance.Write("Cancel only one File (for legacy)");
                    return await CancelSingleFile(targetId, targetFile);
                }
                else // Multi File transfer
                {
                    LogManager.Instance.Write("Cancel only one file of the package (for legacy)");
                    // Only this one file is cancelled inside its package record. Its siblings keep
                    // running.
                    return await CancelSingleFileForLegacy(targetId, targetFile);
                }
            }
            else
            {
                // Every in-progress entry that shares the target's folder is cancelled, whatever
                // package it belongs to.
                var folder = inProgressFileList.Where(ip => ip.ParentId == targetFile.ParentId);
                if (folder == null || folder.Any() == false)
                {
                    return false;
                }

                LogManager.Instance.Write(string.Format("Cancel {0} folder file(s) of Package (for legacy)", folder.Count()));
                return await CancelFolderForLegacy(targetFile.PackageId.ToString(), targetFile.ParentId, folder);
            }
        }

        /// <summary>
        /// Works like CancelSingleFile, but cancels the file inside its stored package record and
        /// sends no stop command to the peer. The status is captured before the entry is
        /// overwritten. The socket closes only for a transferring file while the session is
        /// Sharing.
        /// </summary>
        private async Task<bool> CancelSingleFileForLegacy(string fileShareId, ShareContentsDataContract fileDataContract)
        {
            bool isSocketClosed = false;

            var status = fileDataContract.FileStatus;
            if (fileDataContract.Percent == 100)
            {
                LogManager.Instance.Write(string.Format("CANNOT CANCEL - 100% ({0})", fileDataContract.FileStatus));
                return false; // Finished in sender side 
            }

            NotificationDataManager.Instance.CancelFileOfPackage(fileDataContract.PackageId.ToString(), fileDataContract.ShareId, true);

            UpdateInProgressFileList(fileShareId, fileDataContract.IsSending ? FileShareStatus.SendingFailed : FileShareStatus.ReceivingFailed);

            if (status.IsTransferring() && ShareStatus == ShareStatus.Sharing && isSocketClosed == false) // connecting(waiting), sending, receiving
            {
                await SocketController.Instance.QueueCloseConnection();
                isSocketClosed = true;
            }

            return isSocketClosed;
        }

        /// <summary>
        /// Cancels one folder inside its package in stored data and marks the folder's unfinished
        /// files failed. No stop command is sent. The socket closes only when a file was
        /// transferring and the session is Sharing, and the result reports that.
        /// </summary>
        private async Task<bool> CancelFolderForLegacy(string packageId, string folderId, IEnumerable<ShareContentsDataContract> folderFiles)
        {
            if (folderFiles == null || folderFiles.Any() == false)
            {
                return false;
            }

            bool shouldSocketClose = false;

            NotificationDataManager.Instance.CancelFolderOfPackage(packageId, folderId, true);
            foreach (var f in folderFiles) // inprogressFilelist
            {
                if (f.FileStatus.IsTransferring())
                {
                    shouldSocketClose = true;
                }
                if (f.FileStatus.IsSucceed() == false && f.Percent != 100)
                {
                    UpdateInProgressFileList(f.ShareId, f.IsSending ? FileShareStatus.SendingFailed : FileShareStatus.ReceivingFailed);
                }
            }

            if (shouldSocketClose == false)
            {
                return false;
            }

            if (ShareStatus != ShareStatus.Sharing)
            {
                return false;
            }

            await SocketController.Instance.QueueCloseConnection();
            return true;
        }

        /// <summary>
        /// Stops the whole session only when inProgressFileList is null, is empty, or has every
        /// entry failed. Any entry that has not failed means other files are still running, so the
        /// method returns. Example: three entries, two failed and one Sent, returns; all three
        /// failed cancels the Wi-Fi Direct connect and queues a stop.
        /// </summary>
        private async Task CancelAndStopFileTransferIfAlreadyFinished(bool isSocketClosed)
        {
            if ((inProgressFileList != null) && (inProgressFileList?.Any() ?? false)) // ShareId가 지정이 되더라도 불완전한 multi file을 대비해 리스트가 비어있는가를 체크한다.
            {
                if (inProgressFileList.All(f => f.FileStatus.IsFailed()) == false)
                {
                    return;
                }
            }

            CancelWiFiDirectConnection();

            if(isSocketClosed == false)
            {
                // WaitAndStopFileTransfer queues the stop on taskQueue, so it runs after any start
                // or stop already queued. When a cancel path closed the socket here, no stop is
                // queued.
                await WaitAndStopFileTransfer(true, true);
            }
        }

        /// <summary>
        /// The peer is told only when this side is sending. A receiver gets here from the peer's
        /// own stop, because RunShareStopCommand passes isSending false.
        /// </summary>
        private async Task CancelAllFileTransfer(bool isSending)
        {
            // Stop all file transfer

            CancelWiFiDirectConnection();

            if (isSending)
            {
                await FlowSessionManager.Instance.SendFlowMessage(new SendShareStopCommand(string.Empty));
            }

            // Both Wi-Fi Direct deinitialization and the database update are requested for a full
            // stop.
            await WaitAndStopFileTransfer(true, true);
        }

        /// <summary>
        /// Does nothing unless the connection type is Wi-Fi Direct. A cancel that arrives during
        /// Connecting also sets CanceledForConnecting on the connector.
        /// </summary>
        private void CancelWiFiDirectConnection()
        {
            if (ValnoRiaSettings.ValnoRiaConnectionType != ValnoRiaConnectionType.WiFiDirect)
            {
                return;
            }

            WiFiDirectConnector.Instance.CancelConnect();

            if (ShareStatus == ShareStatus.Connecting)
            {
                WiFiDirectConnector.Instance.CanceledForConnecting = true;
            }
        }
    }
}
