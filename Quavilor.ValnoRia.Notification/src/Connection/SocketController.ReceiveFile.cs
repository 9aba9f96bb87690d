/*
 * Receives one group of files over the data socket, appending decrypted chunks to disk with a
 * start and completed command handshake for each file. ReceiveFile walks a copy of the content
 * list: IsReadyToReceiveFile prepares per-file state, IsReceivedStartCommandForReceiveFile replies
 * with the resume offset (the current length of the partial file) and waits for the start command,
 * WriteFile appends chunks until the expected size is reached, and ProcessReceiveCompleted waits
 * for the completed command. Progress reports are throttled by stopwatch time, and
 * FinishReceiveFile raises Completed with the remote remaining count, also after an exception.
 */
using Quavilor.Foundation.Diagnostics;
using Quavilor.ValnoRia.Notification.Data;
using Quavilor.ValnoRia.Notification.DataContracts;
using Quavilor.ValnoRia.Security.Cipher;
using System;
using System.Collections.Generic;
using System.Diagnostics;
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
        /// Remaining file count reported by the remote side through SetStartEventHandle and
        /// SetCompletedEventHandle and passed on in the Completed event.
        /// </summary>
        private int remainFileCount = 0;
        /// <summary>
        /// Content type for which a PNG thumbnail is saved after the file is received or fails.
        /// </summary>
        private const string DropFileContentType = "DROP";

        /// <summary>
        /// Pending LoadAsync kept so CancelDataReaderLoadOperation, also called from
        /// CloseConnection, can abort a blocked read.
        /// </summary>
        private DataReaderLoadOperation dataReaderLoadOperation;
        /// <summary>
        /// Stopwatch times of the last progress report and of the latest chunk, compared by
        /// NeedUpdateProgressChangedByElapsedTime.
        /// </summary>
        private long previousElapsedMilliseconds;
        private long currentElapsedMilliseconds;

        /// <summary>
        /// The field is cleared even if Cancel throws, so a second call does nothing.
        /// </summary>
        private void CancelDataReaderLoadOperation()
        {
            try
            {
                if (dataReaderLoadOperation != null)
                {
                    dataReaderLoadOperation.Cancel();
                    dataReaderLoadOperation = null;
                }
            }
            catch(Exception e)
            {
                LogManager.Instance.Write($"_dataReaderLoadOperation Exception : {e.Message}");
                dataReaderLoadOperation = null;
            }
        }

        public async Task ReceiveFile(List<ShareContentsDataContract> shareContents)
        {
            LogManager.Instance.Write("(+)");

            //packageData is cleared when data is cancelled.
            //Data will be lost and we should use copying data(currentShareContents).
            List<ShareContentsDataContract> currentShareContents = new List<ShareContentsDataContract>(shareContents);
            // The group id is taken from the first content, and every file of this call is
            // reported under it.
            SocketFileTransferData currentFileData = new SocketFileTransferData(currentShareContents.FirstOrDefault().GroupId);

            FileShareFailedReason failedReason = FileShareFailedReason.None;

            // A completed command that already arrived keeps the remaining count it carried;
            // otherwise the count starts at 0.
            if (completedCommandReceived == false)
            {
                remainFileCount = 0;
            }

            using (DataReader reader = GetReceiveFileDataReader())
            {
                Stopwatch receiveFileStopWatch = new Stopwatch();

                try
                {
                    receiveFileStopWatch.Start();

                    currentFileData.InitializePackageData(currentShareContents);

                    foreach (var content in currentShareContents)
                    {
                        if (IsSocketNull())
                        {
                            break;
                        }

                        // (false, true) skips this file, (true, false) stops the whole group after
                        // the failure was already reported, and (true, true) goes on to the start
                        // handshake.
                        var (isReady, canContinue) = await IsReadyToReceiveFile(currentFileData, content, shareContents);

                        if (isReady == false)
                        {
                            continue;
                        }
                        else if (canContinue == false)
                        {
                            break;
                        }

                        if (IsReceivedStartCommandForReceiveFile(currentFileData) == false)
                        {
                            // when start command not received
                            failedReason = FileShareFailedReason.ReceiveFileTransferStartFailed;
                            break;
                        }

                        // communicationResult false means the completed command never came;
                        // isAbnormallyInterrupted means the stream ended early or decryption
                        // failed. Either ends the group.
                        var (isAbnormallyInterrupted, communicationResult) = await WriteFile(reader, currentFileData, content, receiveFileStopWatch);

                        if (communicationResult == false)
                        {
                            // when completed command not received
                            failedReason = FileShareFailedReason.ReceiveFileTransferCompletedFailed;
                            break;
                        }
                        else if (isAbnormallyInterrupted)
                        {
                            // isAbnormallyInterrupted is true
                            break;
                        }
                    }

                    // Detaching keeps the socket's input stream open when the reader is disposed
                    // by the using block.
                    reader.DetachStream();
                }
                catch (Exception e)
                {
                    LogManager.Instance.Write($"Exception : {e.Message}");

                    // The failure handshake still runs; only a missing completed command changes
                    // the failed reason.
                    if (await ProcessReceiveFileAfterException(currentFileData, currentShareContents) == false)
                    {
                        failedReason = FileShareFailedReason.ReceiveFileTransferCompletedFailed;
                    }
                }
                finally
                {
                    receiveFileStopWatch.Stop();
                }
            }

            // Reached after a normal end, a break or a caught exception, so Completed is raised on
            // each of these paths.
            FinishReceiveFile(currentFileData, currentShareContents, failedReason);
        }

        private DataReader GetReceiveFileDataReader()
        {
            // Partial lets LoadAsync return as soon as some bytes are available, so a load can
            // return fewer bytes than requested, or 0 when the stream has ended.
            DataReader reader = new DataReader(socket.InputStream);
            reader.InputStreamOptions = InputStreamOptions.Partial;
            reader.ByteOrder = ByteOrder.LittleEndian;

            return reader;
        }

        /// <summary>
        /// Returns (isReady, canContinue). Resets throttling times and leftover event signals for
        /// the new file, then skips files of a failed package, files whose folder setup fails and
        /// files already marked failed. A missing target file is the one case that stops the group:
        /// it reports ReceivingFailed, sends the completed command and closes the connection.
        /// </summary>
        private async Task<(bool, bool)> IsReadyToReceiveFile(SocketFileTransferData fileData, ShareContentsDataContract content, List<ShareContentsDataContract> shareContents)
        {
            ResetStopWatchTime();
            ResetEventHandle();

            if (IsMultiTransferFailed(content.PackageId, isSending: false))
            {
                LogManager.Instance.Write("This package is already failed.");
                return (false, true);
            }

            if (fileData.InitializeFolderData(content, shareContents, isSending: false) == false)
            {
                return (false, true);
            }

            fileData.InitializeFileData(content);

            // WriteFile appends to this path, so without an existing file nothing can be received
            // for it.
            if (Storage.FileManager.IsFileExist(fileData.FilePath) == false)
            {
                fileData.UpdateStatus(FileShareStatus.ReceivingFailed);

                OnSendCompletedCommand(fileData);

                if (socket != null)
                {
                    await QueueCloseConnection();
                }

                return (true, false);
            }
            else if (IsFileAlreadyFailed(fileData.FileProgressData.Id))
            {
                return (false, true);
            }

            content.FileStatus = FileShareStatus.Receiving;
            fileData.UpdateFileProgressDataStatus(content.FileStatus);

            return (true, true);
        }

        private long GetReceiveFileOffset(string filePath)
        {
            // The bytes already on disk from an earlier attempt are the resume point; 0 means the
            // file starts from the beginning.
            long offset = new FileInfo(filePath).Length;

            if (offset != 0)
            {
                LogManager.Instance.Write($"offset : {offset}");
            }

            return offset;
        }

        /// <summary>
        /// Wait the start command (ValnoRia Client has to send it if able to receive.)
        /// </summary>
        private bool IsReceivedStartCommandForReceiveFile(SocketFileTransferData fileData)
        {

            long offset = GetReceiveFileOffset(fileData.FilePath);

            // A start command that arrived before this point is handled without waiting.
            if (startCommandReceived)
            {
                OnStartCommandReceived(fileData, offset);
                return true;
            }

            if (WaitStartCommand() == false)
            {
                // when start command not received in time (20sec)
                return false;
            }

            // The event may also have been released by SetEventHandle, which clears the flag; then
            // this returns true without sending the start reply.
            if (startCommandReceived)
            {
                //expected offset to getting file data from remote (is going to be sended)
                OnStartCommandReceived(fileData, offset);
            }

            return true;
        }

        /// <summary>
        /// Clears the flag so the next file waits for its own start command, replies with the
        /// resume offset, and counts the bytes already on disk as completed; for example a
        /// 1,000,000-byte file with 400,000 bytes present starts at 40%.
        /// </summary>
        private void OnStartCommandReceived(SocketFileTransferData fileData, long offset)
        {
            LogManager.Instance.Write("startCommandReceived true");

            startCommandReceived = false;
            fileData.UpdateStatus(FileShareStatus.Receiving);

            OnSendStartCommand(fileData, offset);

            // to send remote, sending request have to add 
            // file already sended by receiver before.
            fileData.AddCompletedBytes(offset);
        }

        /// <summary>
        /// Returns (isAbnormallyInterrupted, communicationResult). Append mode places new bytes
        /// after whatever the resume offset left on disk. Each pass loads at most DefaultBufferSize
        /// bytes, decrypts and appends them; the loop ends when the remaining size reaches 0, the
        /// file completes, the stream yields 0 bytes or decryption fails. Only a completed receive
        /// waits for the completed command.
        /// </summary>
        private async Task<(bool, bool)> WriteFile(DataReader reader, SocketFileTransferData fileData, ShareContentsDataContract content, Stopwatch receiveFileStopWatch)
        {
            bool receiveCompleted = false;
            bool isAbnormallyInterrupted = false;

            // to set mime structure data
            SessionCipher sessionCipher = GetCipher(content.FileInfoData.IvString);

            using (FileStream stream = new FileStream(fileData.FilePath, FileMode.Append, FileAccess.Write, FileShare.ReadWrite))
            {
                UInt64 readBytesLength;

                while (true)
                {
                    // Both false cases set receiveCompleted, so the completed-command wait runs
                    // even after the socket has gone.
                    if (IsPossibleToReceivingLoop(fileData, content) == false)
                    {
                        receiveCompleted = true;
                        break;
                    }

                    // Asking for at most the remaining size keeps a load from reading past the end
                    // of this file into the next file's bytes.
                    readBytesLength = await GetReadBytesLength(reader, fileData.GetRemainedFileSize());

                    // With Partial mode, 0 bytes means the stream ended; whether that counts as
                    // success depends on the byte count reached so far.
                    if (readBytesLength == 0)
                    {
                        if (await IsFileCompletedWhenZeroReadByte(fileData, content))
                        {
                            receiveCompleted = true;
                            break;
                        }
                        else
                        {
                            isAbnormallyInterrupted = true;
                            break;
                        }
                    }

                    byte[] encryptedBytes = GetReceivedBytes(reader, readBytesLength, fileData, sessionCipher);

                    // A null result marks the file as failed and ends the loop as an abnormal
                    // interruption.
                    if (encryptedBytes == null)
                    {
                        LogManager.Instance.Write("Decrypt failed");
                        content.FileStatus = FileShareStatus.ReceivingFailed;
                        fileData.UpdateStatus(content.FileStatus);
                        isAbnormallyInterrupted = true;
                        break;
                    }

                    // The array written here is the decrypted chunk returned by GetReceivedBytes.
                    await stream.WriteAsync(encryptedBytes, 0, encryptedBytes.Length);

                    // The completed count already includes this chunk, because GetReceivedBytes
                    // added its length before decrypting.
                    if (fileData.IsFileCompleted())
                    {
                        UpdateProgressChanged(fileData, FileShareStatus.Receiving, content);
                        receiveCompleted = true;
                        break;
                    }

                    // Not reached for the last chunk, whose report comes from
                    // UpdateProgressChanged above.
                    UpdateElapsedTimeAndFileProgress(fileData, receiveFileStopWatch.ElapsedMilliseconds);
                }
            }

            // An interrupted receive skips this handshake and returns communicationResult true, so
            // ReceiveFile breaks on the interruption rather than recording a completed-command
            // failure.
            if (receiveCompleted)
            {
                if (await ProcessReceiveCompleted(fileData) == false)
                {
                    // when completed command not received
                    return (isAbnormallyInterrupted, false);
                }
            }

            return (isAbnormallyInterrupted, true);
        }

        /// <summary>
        /// Returns false when the loop must stop: a missing socket reports ReceivingFailed with
        /// completed bytes reset, and a remaining size of 0 or less reports Receiving with
        /// PreviousCompletedBytes lowered by one so the final report is not filtered out.
        /// </summary>
        private bool IsPossibleToReceivingLoop(SocketFileTransferData fileData, ShareContentsDataContract content)
        {
            if (IsSocketNull())
            {
                LogManager.Instance.Write("socket or socketListener is null");
                UpdateProgressChangedAndResetCompletedBytes(fileData, FileShareStatus.ReceivingFailed, content);
                return false;
            }

            if (fileData.GetRemainedFileSize() <= 0)
            {
                LogManager.Instance.Write($"received already same file. (File Path : {fileData.FilePath})");
                UpdateProgressChangedAndResetPreviousBytes(fileData, FileShareStatus.Receiving, content);
                return false;
            }

            return true;
        }

        /// <summary>
        /// The stored operation lets CloseConnection cancel the load. The uint cast is reached only
        /// when remainedFileSize is below DefaultBufferSize, so the value fits; for example
        /// 1,300,000 bytes left loads 512000, and 276,000 left loads exactly 276000.
        /// </summary>
        private async Task<UInt64> GetReadBytesLength(DataReader reader, long remainedFileSize)
        {
            if(remainedFileSize >= DefaultBufferSize)
            {
                return await (dataReaderLoadOperation = reader.LoadAsync(DefaultBufferSize));
            }
            else
            {
                //only uint available for transfering file to reader. so int64 -> uint
                return await (dataReaderLoadOperation = reader.LoadAsync((uint)remainedFileSize));
            }
        }
        /// <summary>
        /// Returns true only if the byte count already matches the total; otherwise it reports
        /// ReceivingFailed, resets the completed bytes, sends the completed command and closes the
        /// connection.
        /// </summary>
        private async Task<bool> IsFileCompletedWhenZeroReadByte(SocketFileTransferData fileData, ShareContentsDataContract content)
        {
            if (fileData.IsFileCompleted() == false)
            {
                await UpdateReadByteFailedAndNotCompletedForReceiving(fileData, content);
                return false;
            }
            else
            {
                UpdateReadByteFailedAndCompletedForReceiving(fileData, content);
                return true;
            }
        }
        private async Task UpdateReadByteFailedAndNotCompletedForReceiving(SocketFileTransferData fileData, ShareContentsDataContract content)
        {
            LogManager.Instance.Write($"readBytesLength is 0. " +
                $"(currentFileSize : {fileData.FileProgressData.TotalBytes}, " + 
                $"receivedBytes : {fileData.FileProgressData.CompletedBytes})");

            content.FileStatus = FileShareStatus.ReceivingFailed;
            fileData.UpdateStatus(content.FileStatus);
            fileData.FileProgressData.ResetCompletedBytes();
            OnSendCompletedCommand(fileData);

            if (socket != null)
            {
                await QueueCloseConnection();
            }
        }
        private void UpdateReadByteFailedAndCompletedForReceiving(SocketFileTransferData currentFileData, ShareContentsDataContract content)
        {
            LogManager.Instance.Write($"readBytesLength is 0. currentFileSize, receivedBytes (same) : {currentFileData.FileProgressData.TotalBytes})");

            UpdateProgressChangedAndResetPreviousBytes(currentFileData, FileShareStatus.Receiving, content);
        }

        /// <summary>
        /// Reads exactly the loaded length and counts those bytes as completed before decrypting,
        /// then returns whatever the cipher produced, including null.
        /// </summary>
        private byte[] GetReceivedBytes(DataReader reader, ulong readBytesLength, SocketFileTransferData fileData, SessionCipher sessionCipher)
        {
            // Read the string.
            byte[] buffer = new byte[readBytesLength];
            reader.ReadBytes(buffer);

            // receive completedBytes
            fileData.AddCompletedBytes((long)readBytesLength);
            buffer = GetDecryptedBytes(fileData, sessionCipher, buffer);

            return buffer;
        }

        private byte[] GetDecryptedBytes(SocketFileTransferData fileData, SessionCipher sessionCipher, byte[] encryptedBytes)
        {
            // The last chunk of a file goes through DecryptData and every earlier one through
            // DecryptPartialData, matching GetEncryptedBytes on the sending side, where the last
            // chunk is the one that brings the sent sum to the file length.
            if(fileData.IsFileCompleted() == false)
            {
                return sessionCipher.DecryptPartialData(encryptedBytes);
            }
            else
            {
                return sessionCipher.DecryptData(encryptedBytes);
            }
        }

        /// <summary>
        /// currentElapsedMilliseconds is set first because UpdateNonCompletedFileProgress compares
        /// against it.
        /// </summary>
        private void UpdateElapsedTimeAndFileProgress(SocketFileTransferData fileData, long stopWatchElapsedMilliseconds)
        {
            currentElapsedMilliseconds = stopWatchElapsedMilliseconds;
            previousElapsedMilliseconds = UpdateNonCompletedFileProgress(fileData);
        }

        /// <summary>
        /// Raises a progress event only after a gap of more than 3 ms, but always moves
        /// PreviousCompletedBytes forward so NeedUpdate compares the next chunk against this one.
        /// </summary>
        private long UpdateNonCompletedFileProgress(SocketFileTransferData fileData)
        {
            fileData.UpdateStatus(FileShareStatus.Receiving);

            if (NeedUpdateProgressChangedByElapsedTime())
            {
                previousElapsedMilliseconds = currentElapsedMilliseconds;
                OnProgressChanged(fileData);
            }

            fileData.UpdatePreviousCompletedBytes();
            return previousElapsedMilliseconds;
        }

        private void ResetStopWatchTime()
        {
            previousElapsedMilliseconds = 0;
            currentElapsedMilliseconds = 0;
        }

        private bool NeedUpdateProgressChangedByElapsedTime()
        {
            // The first chunk after ResetStopWatchTime always reports, because previous is 0.
            // Example: previous 1000 and current 1003 give a gap of 3, not reported; current 1004
            // is reported.
            return (previousElapsedMilliseconds == 0 ||
                (currentElapsedMilliseconds - previousElapsedMilliseconds) > 3);
        }

        /// <summary>
        /// Wait the completed command (ValnoRia Client has to send it if able to receive.)
        /// </summary>
        private async Task<bool> ProcessReceiveCompleted(SocketFileTransferData fileData)
        {
            // The thumbnail is written before waiting, so it exists even if the completed command
            // times out.
            SaveThumbnailForDropFile(fileData);

            return await IsReceivedCompletedCommandForReceiveFile(fileData);
        }

        private void SaveThumbnailForDropFile(SocketFileTransferData fileData)
        {
            // will make dummy png file on Flow Folder
            if (fileData.ContentType != DropFileContentType)
            {
                return;
            }

            // The thumbnail is named by the file progress id inside the local flow folder.
            string DropFilePath = Path.Combine(Configuration.FlowFolders.LocalFolder, $"{fileData.FileProgressData.Id}.png");

            // service will get it, make another file on share proc
            Media.Imaging.ImageUtility.SaveThumbnail(fileData.FilePath, DropFilePath);
        }

        private async Task<bool> IsReceivedCompletedCommandForReceiveFile(SocketFileTransferData fileData)
        {
            // A completed command that arrived during the transfer is handled at once.
            if (completedCommandReceived)
            {
                LogManager.Instance.Write("completed Command Received without waiting");

                await OnCompletedCommandReceived(fileData);
                return true;
            }

            if (WaitCompletedCommand() == false)
            {
                return false;
            }

            // As with the start wait, a release by SetEventHandle returns true without the
            // completed handling.
            if (completedCommandReceived)
            {
                LogManager.Instance.Write("completed Command Received After waiting");

                await OnCompletedCommandReceived(fileData);
            }

            return true;
        }

        /// <summary>
        /// Clears the flag for the next file, lets the transfer data settle the final file status,
        /// then sends the completed command back.
        /// </summary>
        private async Task OnCompletedCommandReceived(SocketFileTransferData fileData)
        {
            completedCommandReceived = false;

            await fileData.UpdateReceiveCompletedFileStatus();

            OnSendCompletedCommand(fileData);
        }

        /// <summary>
        /// Same wait as IsReceivedCompletedCommandForReceiveFile but without updating the file
        /// status, and with a 200 ms delay before every return; called from the exception path.
        /// </summary>
        private async Task<bool> IsReceiverCompletedCommandReceivedInException()
        {
            if (completedCommandReceived)
            {
                LogManager.Instance.Write("Exception - completedCommandReceived true");

                completedCommandReceived = false;

                await Task.Delay(200);

                return true;
            }

            LogManager.Instance.Write("Exception - Completed WaitOne In");

            if (WaitCompletedCommand() == false)
            {
                LogManager.Instance.Write("Exception - Failed WaitOne");

                await Task.Delay(200);

                // when completed command not received in time (20sec)
                return false;
            }

            LogManager.Instance.Write("Exception - Completed WaitOne Out");

            if (completedCommandReceived)
            {
                LogManager.Instance.Write("Exception - completedCommandReceived true after waiting");
                completedCommandReceived = false;
            }

            await Task.Delay(200);

            return true;
        }

        /// <summary>
        /// After DeterminateReceivingFailed has updated the transfer data, saves a drop thumbnail
        /// and waits for the completed command; only if it arrived does it send the completed
        /// command and close the connection, while a timeout returns false with the connection left
        /// open.
        /// </summary>
        private async Task<bool> ProcessReceiveFileAfterException(SocketFileTransferData fileData, List<ShareContentsDataContract> shareContents)
        {
            fileData.DeterminateReceivingFailed(shareContents);

            SaveThumbnailForDropFile(fileData);

            if (await IsReceiverCompletedCommandReceivedInException() == false)
            {
                // when completed command not received in time (20sec)
                return false;
            }

            await Task.Delay(200);

            OnSendCompletedCommand(fileData);

            if (socket != null)
            {
                await QueueCloseConnection();
            }

            return true;
        }

        /// <summary>
        /// Cancels any load still pending, then raises Completed with the last handled file's id
        /// and status.
        /// </summary>
        private void FinishReceiveFile(SocketFileTransferData fileData, List<ShareContentsDataContract> shareContents, FileShareFailedReason failedReason)
        {
            CancelDataReaderLoadOperation();

            LogManager.Instance.Write($"remote remain count : {remainFileCount}");

            OnCompleted(fileData, shareContents, remainFileCount, failedReason);
        }
    }
}
