/*
 * Sends one group of files over the data socket as encrypted chunks, using the same start and
 * completed command handshake as receiving. For each content SendFile checks readiness, sends a
 * start command and waits for the reply, whose offset arrives through SetStartEventHandle into
 * fileOffset; CommitBytes then seeks to that offset, streams the rest of the file and waits for
 * the completed command. fileOffset is reset per file and sentFileCount per call. A file from the
 * temp folder is deleted after the normal send path or a completed-command timeout.
 */
using Quavilor.Foundation.Diagnostics;
using Quavilor.ValnoRia.Notification.Configuration;
using Quavilor.ValnoRia.Notification.Data;
using Quavilor.ValnoRia.Notification.DataContracts;
using Quavilor.ValnoRia.Notification.FileTransfer;
using Quavilor.ValnoRia.Notification.Managers;
using Quavilor.ValnoRia.Security.Cipher;
using Quavilor.Storage;
using Quavilor.Toast;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Windows.Storage.Streams;
using Path = System.IO.Path;

namespace Quavilor.ValnoRia.Notification.Connection
{
    public partial class SocketController
    {
        /// <summary>
        /// Resume point from the receiver: set to 0 by IsReadyToSendFile, then replaced by
        /// SetStartEventHandle when the start reply carries a non-zero offset.
        /// </summary>
        private long fileOffset;
        /// <summary>
        /// Counts files sent in this call; written to the log.
        /// </summary>
        private int sentFileCount;
        /// <summary>
        /// Pending StoreAsync kept so CloseConnection and FinishSendFile can cancel a blocked
        /// write.
        /// </summary>
        private DataWriterStoreOperation dataWriterStoreOperation;

        private void CancelDataWriterStoreOperation()
        {
            try
            {
                if (dataWriterStoreOperation != null)
                {
                    dataWriterStoreOperation.Cancel();
                    dataWriterStoreOperation = null;
                }
            }
            catch (Exception e)
            {
                LogManager.Instance.Write($"_dataWriterStoreOperation Exception : {e.Message}");
                dataWriterStoreOperation = null;
            }
        }

        public async Task SendFile(List<ShareContentsDataContract> shareContents)
        {
            LogManager.Instance.Write("(+)");

            //packageData is cleared when data is cancelled.
            //Data will be lost and we should use copying data(currentShareContents).
            List<ShareContentsDataContract> currentShareContents = new List<ShareContentsDataContract>(shareContents);
            SocketFileTransferData currentFileData = new SocketFileTransferData(currentShareContents.FirstOrDefault().GroupId);

            FileShareFailedReason failedReason = FileShareFailedReason.None;

            // Reset before sending; the remote side updates it through the Set event handle calls.
            remainFileCount = 0;
            using (DataWriter writer = new DataWriter(socket.OutputStream))
            {
                bool sendCompleted = false;

                try
                {
                    sentFileCount = 0;

                    currentFileData.InitializePackageData(currentShareContents);

                    foreach (var content in currentShareContents)
                    {
                        // IsSocketClosing also stops the loop while CloseConnection is running.
                        if (IsSocketClosing())
                        {
                            break;
                        }

                        // Cleared per file so the exception path knows whether the file that threw
                        // had finished sending.
                        sendCompleted = false;

                        if (IsReadyToSendFile(currentFileData, content, currentShareContents))
                        {
                            if (IsReceivedStartCommandForSendFile(currentFileData, content) == false)
                            {
                                // when start command not received
                                failedReason = FileShareFailedReason.SendFileTransferStartFailed;
                                break;
                            }

                            var (isAbnormallyInterrupted, communicationResult, fileSent) = await CommitBytes(writer, currentFileData, content);

                            if (fileSent)
                            {
                                sendCompleted = true;
                            }

                            // A missing completed command records the reason but does not stop the
                            // loop by itself; CommitBytes returns isAbnormallyInterrupted true
                            // alongside it, which does.
                            if (communicationResult == false)
                            {
                                // when completed command not received
                                failedReason = FileShareFailedReason.SendFileTransferCompletedFailed;
                            }

                            if (isAbnormallyInterrupted)
                            {
                                // isAbnormallyInterrupted is true
                                break;
                            }
                        }
                    }
                    // Keeps the socket output stream open when the writer is disposed by the using
                    // block.
                    writer.DetachStream();
                }
                catch (Exception e)
                {
                    LogManager.Instance.Write($"Exception : {e.Message}");

                    // A false return leaves the method before FinishSendFile, so no Completed
                    // event is raised for this group on that path.
                    if (ProcessSendFileAfterException(currentFileData, currentShareContents, sendCompleted) == false)
                    {
                        // when socket alread null
                        return;
                    }

                    // when completed command not received in time (20sec)
                    if (IsSenderCompletedCommandReceivedInException() == false)
                    {
                        failedReason = FileShareFailedReason.SendFileTransferCompletedFailed;
                    }
                }
            }

            FinishSendFile(currentFileData, currentShareContents, failedReason);
        }

        /// <summary>
        /// Resets event signals and fileOffset for the new file, then skips files of a failed
        /// package, files whose folder setup fails, empty files and files already marked failed; an
        /// empty file is reported as SendingFailed.
        /// </summary>
        private bool IsReadyToSendFile(SocketFileTransferData fileData, ShareContentsDataContract content, List<ShareContentsDataContract> shareContents)
        {
            ResetEventHandle();

            if (IsMultiTransferFailed(content.PackageId, isSending: true))
            {
                LogManager.Instance.Write("This package is already failed.");
                return false;
            }

            if (fileData.InitializeFolderData(content, shareContents, isSending: true) == false)
            {
                return false;
            }

            fileData.InitializeFileData(content);

            if (content.FileInfoData.FileSize == 0)
            {
                UpdateProgressChanged(fileData, FileShareStatus.SendingFailed, content);
                return false;
            }

            if (IsFileAlreadyFailed(fileData.FileProgressData.Id))
            {
                return false;
            }

            // Cleared before the start command goes out so a previous file's offset cannot carry
            // over; the reply may then set it.
            fileOffset = 0;

            return true;
        }

        /// <summary>
        /// True ends the send loop: a read of 0 bytes means the file stream is at its end, and a
        /// missing socket marks the file SendingFailed with completed bytes reset. In both cases
        /// CommitBytes treats the file as finished and runs the completed handshake.
        /// </summary>
        private bool HasProblemBeforeWriting(int length, SocketFileTransferData fileData, ShareContentsDataContract content)
        {
            if (length <= 0)
            {
                LogManager.Instance.Write("no read buffer");
                return true;
            }
            else if (IsSocketNull())
            {
                UpdateProgressChangedAndResetCompletedBytes(fileData, FileShareStatus.SendingFailed, content);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Wait the start command for sending file (ValnoRia Client has to response it if able to receive.)
        /// </summary>
        private bool IsReceivedStartCommandForSendFile(SocketFileTransferData fileData, ShareContentsDataContract content)
        {
            // The command goes out before the wait, and ResetEventHandle cleared stale signals
            // earlier, so the wait is released by a reply after this start command or by
            // SetEventHandle.
            OnStartCommandSent(fileData, content);

            if (WaitStartCommand() == false)
            {
                // when start command not received in time (20sec)
                return false;
            }

            return true;
        }

        private void OnStartCommandSent(SocketFileTransferData fileData, ShareContentsDataContract content)
        {
            content.FileStatus = FileShareStatus.Sending;
            fileData.UpdateStatus(content.FileStatus);

            OnSendStartCommand(fileData);
        }

        /// <summary>
        /// True when the receiver already holds all the bytes or more, for example offset 500000
        /// for a 500000-byte file.
        /// </summary>
        private bool IsCompletedOrExceedOffset(long fileTotalBytes)
        {
            return fileOffset >= fileTotalBytes;
        }

        private void OnProgressChangedByCompletedOrExceedOffset(SocketFileTransferData fileData, ShareContentsDataContract content)
        {
            LogCompletedOrExceedFileOffset(fileData);

            // when it is total file size, it is able to show 100%
            fileData.AddFileTotalBytesInCompletedBytes();

            content.FileStatus = FileShareStatus.Sending;
            fileData.UpdateStatus(content.FileStatus);

            OnSendCompletedCommand(fileData);
        }

        private void LogCompletedOrExceedFileOffset(SocketFileTransferData fileData)
        {
            if(fileOffset == fileData.FileProgressData.TotalBytes)
            {
                LogManager.Instance.Write($"The offset and file size are the same.");
            }
            else
            {
                LogManager.Instance.Write($"The offset({fileOffset}) exceeded the file size({fileData.FileProgressData.TotalBytes}).");
            }
        }

        /// <summary>
        /// Counts the offset as completed so the progress percentage starts where the receiver left
        /// off, and moves the read position there; the returned value seeds the running sum in
        /// CommitBytes.
        /// </summary>
        private ulong ApplyOffset(SocketFileTransferData fileData, FileStream stream)
        {
            // when restart a transfer, it will calculate accurate % of progress to show
            fileData.AddCompletedBytes(fileOffset);

            // get data from offset start
            stream.Seek(fileOffset, SeekOrigin.Begin);
            return (ulong)fileOffset;
        }

        private bool TotalAndCompletedSizeIsSame(ulong totalSize, ulong completedSize)
        {
            return totalSize == completedSize;
        }

        /// <summary>
        /// Trims the shared buffer to the bytes actually read, so a short last chunk carries no
        /// leftover bytes from the previous read.
        /// </summary>
        private byte[] GetCopiedBuffer(byte[] buffer, int ret)
        {
            byte[] writeBuffer = new byte[ret];
            //And then copy to the exact size needed for writing and write.
            Array.Copy(buffer, writeBuffer, ret);
            return writeBuffer;
        }

        /// <summary>
        /// isCompleted marks the final chunk, which goes through EncryptData; every earlier chunk
        /// goes through EncryptPartialData.
        /// </summary>
        private byte[] GetEncryptedBytes(bool isCompleted, SessionCipher sessionCipher, byte[] plainBytes)
        {
            if(isCompleted == false)
            {
                return sessionCipher.EncryptPartialData(plainBytes);
            }
            else
            {
                return sessionCipher.EncryptData(plainBytes);
            }
        }

        /// <summary>
        /// The operation is stored before it is awaited so CancelDataWriterStoreOperation can
        /// cancel it while the write is pending.
        /// </summary>
        private async Task StoreBuffer(DataWriter writer, byte[] writeBuffer)
        {
            writer.WriteBytes(writeBuffer);
            DataWriterStoreOperation store = writer.StoreAsync();
            await (dataWriterStoreOperation = store);
        }

        /// <summary>
        /// Returns whether sending may go on, and whether the completed command arrived.
        /// </summary>
        private (bool, bool) ProcessSendCompleted(SocketFileTransferData fileData, ShareContentsDataContract content)
        {
            OnSendCompletedCommand(fileData);

            if (IsSocketClosing())
            {
                LogManager.Instance.Write("don't try Completed WaitOne - socket is already null");
                return (false, true);
            }

            if (WaitCompletedCommand() == false)
            {
                RemoveTempFolderFile(content.FileInfoData.FilePath);
                // when completed command not received in time (20sec)
                return (false, false);
            }

            return (true, true);
        }

        private void RemoveTempFolderFile(string filePath)
        {
            // Only files directly in the tempfiles folder are deleted; a file in a subfolder or
            // elsewhere is left alone.
            if (Path.GetDirectoryName(filePath) == GetTempFilesFolder())
            {
                FileManager.RemoveFile(filePath);
            }
        }

        /// <summary>
        /// Returns (isAbnormallyInterrupted, communicationResult, fileSent). sum tracks the byte
        /// position in the file, starting at the resume offset, and the chunk that brings it to the
        /// stream length is the final one. Example: a 1,200,000-byte file resumed at 600,000 sends
        /// 512000 bytes (sum 1,112,000) with EncryptPartialData, then 88,000 bytes (sum 1,200,000)
        /// with EncryptData.
        /// </summary>
        private async Task<(bool, bool, bool)> CommitBytes(DataWriter writer, SocketFileTransferData fileData, ShareContentsDataContract content)
        {
            bool sendCompleted = false;
            bool isReceivedCompletedCommand = false;

            // to set mime structure data
            SessionCipher sessionCipher = GetCipher(content.FileInfoData.IvString);

            using (FileStream stream = new FileStream(content.FileInfoData.FilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                // need data when sending is failed
                UInt64 sum = 0;

                byte[] buffer = new byte[DefaultBufferSize];

                // apply start command offset for restarting sending
                if(fileOffset > 0)
                {
                    // this file was already received
                    if (IsCompletedOrExceedOffset(fileData.FileProgressData.TotalBytes) == true)
                    {
                        LogManager.Instance.Write($"Sent file Count : {++sentFileCount}");
                        OnProgressChangedByCompletedOrExceedOffset(fileData, content);
                        sendCompleted = true;

                        if (WaitCompletedCommand() == false)
                        {
                            // when completed command not received in time (20sec)
                            return (true, false, sendCompleted);
                        }

                        return (false, true, sendCompleted);
                    }

                    sum = ApplyOffset(fileData, stream);
                }

                // read should be treated as synchronous code
                while (true)
                {
                    int ret = await stream.ReadAsync(buffer, 0, buffer.Length);

                    if (HasProblemBeforeWriting(ret, fileData, content) == true)
                    {
                        sendCompleted = true;
                        break;
                    }

                    // to calcurate sended file
                    sum += (uint)ret;

                    byte[] writeBuffer = GetCopiedBuffer(buffer, ret);
                    // The final-chunk test uses sum after this chunk was added, so the last chunk
                    // is the one that reaches the stream length.
                    await StoreBuffer(writer, GetEncryptedBytes(TotalAndCompletedSizeIsSame((ulong)stream.Length, sum), sessionCipher, writeBuffer));
                    // Completed bytes grow by the plaintext chunk length, not by the encrypted
                    // length.
                    fileData.AddCompletedBytes(ret);

                    if (TotalAndCompletedSizeIsSame((ulong)stream.Length, sum))
                    {
                        LogManager.Instance.Write($"Sent file Count : {++sentFileCount}");
                        UpdateProgressChanged(fileData, FileShareStatus.Sending, content);
                        sendCompleted = true;
                        break;
                    }

                    // Intermediate chunks report progress without changing the content status;
                    // PreviousCompletedBytes then advances so NeedUpdate compares the next chunk
                    // against this one.
                    UpdateProgressChangedWithoutContent(fileData, FileShareStatus.Sending);
                    fileData.UpdatePreviousCompletedBytes();
                }
            }

            // The loop above exits only by setting sendCompleted, through a full send or through
            // HasProblemBeforeWriting.
            if (sendCompleted)
            {
                var result = ProcessSendCompleted(fileData, content);
                isReceivedCompletedCommand = result.Item2;
                if (result.Item1 == false)
                {
                    // when socket is already closing or completed command not received
                    return (true, result.Item2, sendCompleted);
                }
            }

            // Reached after the completed command arrived; deletes the file if it came from the
            // temp folder.
            RemoveTempFolderFile(content.FileInfoData.FilePath);
            return (false, isReceivedCompletedCommand, sendCompleted);
        }

        private string GetTempFilesFolder()
        {
            return Path.Combine(FlowFolders.LocalFolder, "tempfiles");
        }

        /// <summary>
        /// Returns whether the caller should still wait for the completed command: false when the
        /// file that threw had already finished sending, or when the socket is closing. The
        /// completed command is sent in every case.
        /// </summary>
        private bool ProcessSendFileAfterException(SocketFileTransferData fileData, List<ShareContentsDataContract> shareContents, bool sendCompleted)
        {
            fileData.DeterminateSendingFailed(shareContents);
            OnSendCompletedCommand(fileData);

            if (sendCompleted)
            {
                return false;
            }
            else if (IsSocketClosing())
            {
                LogManager.Instance.Write("Exception - don't try Completed WaitOne - socket is already null");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Waits on the event without checking completedCommandReceived first; false after 20
        /// seconds sets the completed-failed reason in SendFile.
        /// </summary>
        private bool IsSenderCompletedCommandReceivedInException()
        {
            LogManager.Instance.Write("Exception - Completed WaitOne In");

            if (WaitCompletedCommand() == false)
            {
                LogManager.Instance.Write("Exception - Failed WaitOne");
                return false;
            }

            LogManager.Instance.Write("Exception - Completed WaitOne Out");

            return true;
        }

        /// <summary>
        /// Cancels a pending store before raising Completed with the remote remaining count.
        /// </summary>
        private void FinishSendFile(SocketFileTransferData fileData, List<ShareContentsDataContract> shareContents, FileShareFailedReason failedReason)
        {
            CancelDataWriterStoreOperation();

            LogManager.Instance.Write($"remote remain count : {remainFileCount}");

            OnCompleted(fileData, shareContents, remainFileCount, failedReason);
        }
    }
}
