/*
 * Runs a TCP socket endpoint that sends or receives clipboard file contents in encrypted chunks,
 * used through the shared Instance. QueueOpenSocketListener first closes any previous connection,
 * then binds a listener on a port the system picks, opens a USB port mapping when the connection
 * type is Usb, and tells the peer the host and port through a flow message. The first accepted
 * connection becomes the active socket and raises Connected; if none arrives within the timeout,
 * ConnectionFailed is raised instead. SendFile and ReceiveFile then stream each file through a
 * SessionCipher and report the outcome in one Completed event. Opening and closing both go through
 * socketQueue, so they run in the order they were requested.
 */
#region NameSpaces

using Quavilor.Foundation.Diagnostics;
using Quavilor.ValnoRia.Notification.Core;
using Quavilor.ValnoRia.Notification.Data;
using Quavilor.ValnoRia.Notification.DataContracts;
using Quavilor.ValnoRia.Notification.Managers;
using Quavilor.ValnoRia.Notification.Sender;
using Quavilor.ValnoRia.Security.Cipher;
using Quavilor.ValnoRia.Settings;
using Quavilor.Storage;
using Quavilor.Threading;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Windows.Networking.Sockets;
using Windows.Storage;
using Windows.Storage.Streams;
using Windows.System.Threading;
using Quavilor.ValnoRia.Notification.Configuration;
using Quavilor.ValnoRia.Connection.Usb;
#endregion

namespace Quavilor.ValnoRia.Notification.Connection
{
    public class ClipboardSocketController : BaseSocketController
    {
        #region Fields (10)

        /// <summary>
        /// Chunk size in bytes for both directions: each read from a file and each load from the
        /// socket asks for at most this many bytes.
        /// </summary>
        private const int DefaultBufferSize = 512000;
        private static ClipboardSocketController instance = null;
        private ClipboardSocketStatus clipboardSocketStatus;
        private Windows.Networking.Sockets.StreamSocket socket;
        private Windows.Networking.Sockets.StreamSocketListener socketListener;
        /// <summary>
        /// Set only while a listener is waiting for its first connection; StopSocketConnectionTimer
        /// cancels it and clears it, so a connection that arrives in time also stops the failure
        /// callback.
        /// </summary>
        private ThreadPoolTimer socketConnectionTimer = null;
	    /// <summary>
	    /// Wait in milliseconds (30 seconds) between starting the listener and raising
	    /// ConnectionFailed when no peer has connected.
	    /// </summary>
	    private int socketConnectionDelay = 30000;
        /// <summary>
        /// Local port the listener was bound to; it stays 0 until binding reports a port, and
        /// CloseUsbPort does nothing for 0.
        /// </summary>
        private int clipboardSocketPort = 0;
        /// <summary>
        /// Set while CloseConnection runs, so a second call made during that time only logs and
        /// returns.
        /// </summary>
        private bool isClosingConnection = false;
        /// <summary>
        /// All opens and closes are enqueued here, so they run in the order they were requested.
        /// </summary>
        private TaskQueue socketQueue = new TaskQueue(1);

        #endregion Fields

        #region Events (3)

        // Events
        public event EventHandler Connected;
        public event EventHandler ConnectionFailed;
        public event EventHandler<SocketCompletedEventArgs> Completed;

        #endregion Events

        #region Constructors (1)

        public ClipboardSocketController() : base()
        {
        }

        #endregion Constructors

        #region Properties (2)

        /// <summary>
        /// Creates the controller the first time it is read and returns that same object
        /// afterwards.
        /// </summary>
        public static ClipboardSocketController Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new ClipboardSocketController();
                }

                return instance;
            }
        }

        public ClipboardSocketStatus ClipboardSocketStatus
        {
            get { return clipboardSocketStatus; }
            set { clipboardSocketStatus = value; }
        }

        #endregion Properties

        #region Methods (28)

        /// <summary>
        /// Asks the USB connectivity layer to accept TCP connections on the given port, so a peer
        /// connected over USB can reach the listener; returns that layer's success flag.
        /// </summary>
        private bool OpenUsbPort(int port)
        {
            LogManager.Instance.Write(string.Format("{0}", port));
            var ci = new ConnectivityInfo(CONN_TYPE.CONN_LISTEN, CONN_PROTO.CONN_PROTO_TCP,
                port);
            return ConnectivityWrapper.Instance.OpenConnection(ref ci);
        }

        private void CloseUsbPort(int port)
        {
            if (port == 0)
            {
                return;
            }
            LogManager.Instance.Write(string.Format("{0}", port));
            ConnectivityWrapper.Instance.CloseConnection(port);
        }

        /// <summary>
        /// Status is Connecting from here until a connection is received or the connection is
        /// closed.
        /// </summary>
        private async Task OpenSocketListener(string hostName)
        {
            LogManager.Instance.Write("(+)");
            this.clipboardSocketStatus = ClipboardSocketStatus.Connecting;
            this.socketListener = new StreamSocketListener();
            this.socketListener.ConnectionReceived += OnSocketConnectionReceived;
            // The timeout starts before binding, so it also covers the time spent binding and
            // announcing the port.
            this.socketConnectionTimer = ThreadPoolTimer.CreateTimer(socketConnectionTimer_Tick, TimeSpan.FromMilliseconds(socketConnectionDelay));
            // An empty service name makes the listener bind to a port the system chooses, which is
            // then read back below.
            await socketListener.BindServiceNameAsync(string.Empty);

            if (socketListener.Information != null)
            {
                this.clipboardSocketPort = int.Parse(socketListener.Information.LocalPort);
                LogManager.Instance.Write(string.Format("clipboardSocketPort = {0}", this.clipboardSocketPort));
            }

            // In USB mode the chosen port must also be opened on the USB link; if that fails, the
            // peer is never told about the port.
            if (Quavilor.ValnoRia.Settings.ValnoRiaSettings.ValnoRiaConnectionType == ValnoRiaConnectionType.Usb)
            {
                if (!OpenUsbPort(this.clipboardSocketPort))
                {
                    LogManager.Instance.Write("USB open port failed");
                    OnConnectionFailed();
                    return;
                }
            }

            // Tells the peer which host and port to connect to for the clipboard transfer.
            await FlowSessionManager.Instance.SendFlowMessage(
                new SendSocketServerOpenedCommand(SocketServerType.Clipboard, hostName, this.clipboardSocketPort));
        }

        /// <summary>
        /// Runs only if the timeout elapses before a connection arrives; it clears the timer and
        /// reports the failure.
        /// </summary>
        private async void socketConnectionTimer_Tick(ThreadPoolTimer timer)
        {
            LogManager.Instance.Write("(+)");
            StopSocketConnectionTimer();
            OnConnectionFailed();
        }

        private void StopSocketConnectionTimer()
        {
            LogManager.Instance.Write("(+)");
            if (socketConnectionTimer != null)
            {
                socketConnectionTimer.Cancel();
                socketConnectionTimer = null;
            }
        }

        /// <summary>
        /// Accepts an incoming connection, stops the timeout, and replaces any earlier socket so
        /// that only one socket is active at a time.
        /// </summary>
        private void OnSocketConnectionReceived(StreamSocketListener sender, StreamSocketListenerConnectionReceivedEventArgs args)
        {
            LogManager.Instance.Write("(+)");

            StopSocketConnectionTimer();
            DisposeSocket();
            clipboardSocketStatus = ClipboardSocketStatus.Connected;
            socket = args.Socket;
            OnConnected();
        }

        private void OnConnected()
        {
            Connected?.Invoke(this, null);
        }

        private void OnConnectionFailed()
        {
            ConnectionFailed?.Invoke(this, null);
        }

        /// <summary>
        /// For a send, only the status is filled in. For a receive, the file list, clipboard string
        /// and clipboard type are also passed on to handlers.
        /// </summary>
        private void OnCompleted(
            bool isSending, bool isSuccess,
            ClipboardType type = ClipboardType.Image, List<FileDataContract> fileList = null, string html = "")
        {
            SocketCompletedEventArgs socketCompletedEventArgs = new SocketCompletedEventArgs();
            if (isSending)
            {
                socketCompletedEventArgs.LastFileShareStatus = isSuccess ?
                    FileShareStatus.Sent :
                    FileShareStatus.SendingFailed;
            }
            else
            {
                socketCompletedEventArgs.LastFileShareStatus = isSuccess ?
                     FileShareStatus.Received :
                     FileShareStatus.ReceivingFailed;

                socketCompletedEventArgs.FileList = fileList;
                socketCompletedEventArgs.ClipboardStrings = html;
                socketCompletedEventArgs.ClipboardShareType = type;
            }
            Completed?.Invoke(this, socketCompletedEventArgs);
        }

        /// <summary>
        /// Writes every listed file to the connected socket, one after another, and raises
        /// Completed with the result. A null list returns at once without raising Completed.
        /// </summary>
        public async Task SendFile(ClipboardData clipboardData)
        {
            List<FileDataContract> fileList = clipboardData.FileList;
            if (fileList == null)
            {
                return;
            }
            LogManager.Instance.Write($"Count : {fileList.Count}");

            bool isSuccess = false;
            // Only one writer is used for the whole batch, so the files reach the peer back to
            // back in list order.
            using (DataWriter writer = new DataWriter(socket.OutputStream))
            {
                try
                {
                    int successCount = 0;
                    foreach (FileDataContract file in fileList)
                    {
                        // A closed connection ends the loop early; the files that were not sent
                        // keep successCount below the list count, so the batch is reported as
                        // failed.
                        if (IsSocketNull())
                        {
                            break;
                        }
                        if (await CommitBytes(file, writer))
                        {
                            successCount++;
                        }
                    }
                    // The batch counts as a success only when every file was committed in full.
                    // For example, 2 of 3 files gives a failure.
                    if (successCount == fileList.Count())
                    {
                        isSuccess = true;
                    }
                }
                catch (Exception e)
                {
                    LogManager.Instance.Write($"Exception : {e.Message}");
                    LogManager.Instance.Write(e.StackTrace);
                    LogManager.Instance.Write(e.InnerException?.Message);
                }
                finally
                {
                    // Detaching lets the writer be disposed without closing the socket's output
                    // stream, which later transfers still use.
                    writer.DetachStream();
                }
            }
            OnCompleted(true, isSuccess);
        }

        /// <summary>
        /// Reads one file in chunks, encrypts each chunk and flushes it to the socket. Returns true
        /// only after the byte count reaches the file's length.
        /// </summary>
        private async Task<bool> CommitBytes(FileDataContract file, DataWriter writer)
        {
            bool isCompleted = false;
            SessionCipher sessionCipher = GetCipher(file.IvString);

            using (FileStream fs = new FileStream(file.FilePath, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite))
            {
                long completedBytes = 0;

                while (true)
                {
                    // A new buffer is made for each read, and the result is copied into an array
                    // of exactly the size read, because the cipher receives the whole array.
                    byte[] bytes = new byte[DefaultBufferSize];
                    int ret = await fs.ReadAsync(bytes, 0, bytes.Length);
                    if (HasProblemBeforeWriting(ret))
                    {
                        break;
                    }
                    byte[] tempBytes = new byte[ret];
                    Array.Copy(bytes, tempBytes, ret);
                    completedBytes += ret;
                    // Only the chunk that brings the count up to the file length is encrypted with
                    // EncryptData; earlier chunks use EncryptPartialData. For example, a
                    // 1,200,000-byte file is sent as 512000 and 512000 partial chunks, then a
                    // final 176000-byte chunk.
                    tempBytes = GetEncryptBytes(sessionCipher, tempBytes, TotalAndCompletedSizeIsSame(fs.Length, completedBytes));
                    writer.WriteBytes(tempBytes);
                    await writer.StoreAsync();

                    LogManager.Instance.Write(string.Format("{0} ({1}/{2})", file.FileName, completedBytes, fs.Length));

                    if (completedBytes == fs.Length)
                    {
                        isCompleted = true;
                        break;
                    }
                }
            }
            return isCompleted;
        }

        /// <summary>
        /// Stops the loop at end of file, on a read error result, or when the connection has been
        /// torn down.
        /// </summary>
        private bool HasProblemBeforeWriting(int ret)
        {
            if (ret <= 0)
            {
                return true;
            }
            if (IsSocketNull())
            {
                return true;
            }
            return false;
        }

        private bool TotalAndCompletedSizeIsSame(long totalSize, long completedSize)
        {
            return totalSize == completedSize;
        }

        /// <summary>
        /// Picks partial or final encryption for a chunk; the sender and receiver must make the
        /// same choice for each chunk.
        /// </summary>
        private byte[] GetEncryptBytes(SessionCipher sessionCipher, byte[] bytes, bool isCompleted)
        {
            if (!isCompleted)
            {
                return sessionCipher.EncryptPartialData(bytes);
            }
            return sessionCipher.EncryptData(bytes);
        }

        /// <summary>
        /// Receives each listed file from the socket into the clipboard folder and raises Completed
        /// with the file list and clipboard data. The files are expected in the same order the
        /// sender wrote them.
        /// </summary>
        public async Task ReceiveFile(ClipboardData clipboardData)
        {
            bool isSuccess = false;
            List<FileDataContract> fileList = clipboardData.FileList;

            using (DataReader reader = GetReceiveFileDataReader())
            {
                try
                {
                    if (fileList == null)
                    {
                        return;
                    }
                    LogManager.Instance.Write($"Count : {fileList.Count}");

                    int successCount = 0;
                    foreach (FileDataContract file in fileList)
                    {
                        string receiveFilePath = GetClipboardReceiveFilePath(file);
                        // The target path must be inside the clipboard folder and the file must
                        // already exist; otherwise receiving stops at that file.
                        if (!IsInClipboardFolder(receiveFilePath) || !FileManager.IsFileExist(receiveFilePath))
                        {
                            return;
                        }
                        if (await WriteBytes(receiveFilePath, file, reader))
                        {
                            successCount++;
                        }
                    }
                    if (successCount == fileList.Count())
                    {
                        isSuccess = true;
                    }
                }
                catch (Exception e)
                {
                    LogManager.Instance.Write($"Exception : {e.Message}");
                }
                finally
                {
                    // The reader is detached on every path, so disposing it does not dispose
                    // the socket's input stream.
                    reader.DetachStream();
                }
            }
            OnCompleted(false, isSuccess, (ClipboardType)clipboardData.Type, fileList, clipboardData.ClipboardString);
        }

        private string GetClipboardReceiveFilePath(FileDataContract file)
        {
            return Path.Combine(GetClipboardReceiveFolder(), file.FileName);
        }

        private string GetClipboardReceiveFolder()
        {
            return Configuration.FlowFolders.LocalFolder + @"\clipboard";
        }

        /// <summary>
        /// Resolves both paths to full form and checks the prefix. The base path gets a trailing
        /// separator, so a sibling folder such as "clipboard2" does not match "clipboard".
        /// </summary>
        private bool IsInClipboardFolder(string path)
        {
            string basePath = Path.GetFullPath(GetClipboardReceiveFolder())
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(path);
            return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }

        private DataReader GetReceiveFileDataReader()
        {
            DataReader dataReader = new DataReader(socket.InputStream);
            // With partial mode, LoadAsync can finish with fewer bytes than requested, so callers
            // must use the count it returns.
            dataReader.InputStreamOptions = InputStreamOptions.Partial;
            dataReader.ByteOrder = ByteOrder.LittleEndian;
            return dataReader;
        }

        /// <summary>
        /// Appends one file's decrypted bytes to its target file until the byte count reaches
        /// FileSize. Returns false if the socket is gone, the stream ends early, or decryption
        /// returns null.
        /// </summary>
        private async Task<bool> WriteBytes(string receiveFilePath, FileDataContract file, DataReader reader)
        {
            bool isSuccess = false;
            SessionCipher sessionCipher = GetCipher(file.IvString);

            // Append mode adds the bytes after anything the file already holds.
            using (FileStream stream = new FileStream(receiveFilePath, System.IO.FileMode.Append, System.IO.FileAccess.Write, System.IO.FileShare.ReadWrite))
            {
                long receivedBytesLength = 0;
                do
                {
                    if (IsSocketNull())
                    {
                        return isSuccess;
                    }

                    // Never asks for more than the bytes still missing, so this file's loads do
                    // not take bytes that belong to the next file in the stream.
                    ulong readBytesLength = await GetLoadedBytesLength(reader, file.FileSize - receivedBytesLength);
                    // Zero bytes means the stream has ended; that is a success only if the file is
                    // already complete. A FileSize of 0 gives LoadAsync(0), which returns 0 and
                    // counts as complete.
                    if (readBytesLength == 0)
                    {
                        isSuccess = IsAlreadyReceived(file.FileSize, receivedBytesLength);
                        return isSuccess;
                    }

                    byte[] bytes = new byte[readBytesLength];
                    reader.ReadBytes(bytes);

                    receivedBytesLength += (long)readBytesLength;

                    // Decrypts with DecryptData only for the chunk that completes the file,
                    // matching what the sender does for its last chunk.
                    bytes = GetDecryptBytes(sessionCipher, bytes, TotalAndCompletedSizeIsSame(file.FileSize, receivedBytesLength));
                    if (bytes == null)
                    {
                        LogManager.Instance.Write("Decrypt failed");
                        return isSuccess;
                    }

                    await stream.WriteAsync(bytes, 0, bytes.Length);

                    LogManager.Instance.Write(string.Format("{0} ({1}/{2})", file.FileName, receivedBytesLength, file.FileSize));
                }
                while (file.FileSize != receivedBytesLength);
                isSuccess = true;
            }
            return isSuccess;
        }

        /// <summary>
        /// Requests the smaller of the remaining size and the chunk size. For example, 600000 bytes
        /// remaining loads 512000 bytes, and 88000 remaining loads 88000 bytes.
        /// </summary>
        private async Task<ulong> GetLoadedBytesLength(DataReader reader, long remainedFileSize)
        {
            ulong readBytesLength = 0;
            if (remainedFileSize >= DefaultBufferSize)
            {
                readBytesLength = await reader.LoadAsync(DefaultBufferSize);
            }
            else
            {
                readBytesLength = await reader.LoadAsync((uint)remainedFileSize);
            }
            return readBytesLength;
        }

        /// <summary>
        /// Decides whether an empty load still means success, and logs either case.
        /// </summary>
        private bool IsAlreadyReceived(long fileSize, long receivedBytesLength)
        {
            if (fileSize == receivedBytesLength)
            {
                LogManager.Instance.Write(string.Format("readBytesLength is 0. currentFileSize, receivedBytes (same) : {0})", fileSize));
                return true;
            }
            LogManager.Instance.Write(string.Format("readBytesLength is 0. (currentFileSize : {0}, receivedBytes : {1})", fileSize, receivedBytesLength));
            return false;
        }

        private byte[] GetDecryptBytes(SessionCipher sessionCipher, byte[] bytes, bool isCompleted)
        {
            if (!isCompleted)
            {
                return sessionCipher.DecryptPartialData(bytes);
            }
            return sessionCipher.DecryptData(bytes);
        }

        /// <summary>
        /// Tears down the timer, USB port mapping, listener and socket, in that order, and ends
        /// with the status set to Disconnected.
        /// </summary>
        private async Task CloseConnection()
        {
            // The guard drops a close that starts while another close is still running.
            if (!isClosingConnection)
            {
                isClosingConnection = true;
                LogManager.Instance.Write("(+)");
                try
                {
                    StopSocketConnectionTimer();
                    clipboardSocketStatus = ClipboardSocketStatus.Disconnecting;
                    // The USB mapping is closed only in USB mode, which is the only mode where
                    // OpenSocketListener opened it.
                    if (ValnoRiaSettings.ValnoRiaConnectionType == ValnoRiaConnectionType.Usb)
                    {
                        CloseUsbPort(clipboardSocketPort);
                    }
                    // The listener's pending I/O is cancelled and its handler removed before it is
                    // disposed, so no new connection is handed to the controller during teardown.
                    await DisposeSocketListener();
                    DisposeSocket();
                    clipboardSocketStatus = ClipboardSocketStatus.Disconnected;
                }
                catch (Exception ex)
                {
                    LogManager.Instance.Write("Exception : " + ex.Message);
                    // If teardown throws, both references are still cleared, so later checks see
                    // the connection as gone.
                    socket = null;
                    socketListener = null;
                }
                isClosingConnection = false;
            }
            else
            {
                LogManager.Instance.Write("Already closing sockets...");
            }
        }
        private async Task DisposeSocketListener()
        {
            if (socketListener != null)
            {
                LogManager.Instance.Write("socketListener.Dispose()");
                await socketListener.CancelIOAsync();
                socketListener.ConnectionReceived -= OnSocketConnectionReceived;
                socketListener.Dispose();
                socketListener = null;
            }
        }

        private void DisposeSocket()
        {
            if (socket != null)
            {
                LogManager.Instance.Write("socket.Dispose()");
                socket.Dispose();
                socket = null;
            }
        }

        /// <summary>
        /// Transfers treat the connection as gone when either the listener or the socket has been
        /// cleared, which CloseConnection does to both.
        /// </summary>
        private bool IsSocketNull()
        {
            return socketListener == null || socket == null;
        }

        public bool IsConnected()
        {
            LogManager.Instance.Write("(+)");
            // The socket must exist and the status must be Connected.
            if (socket != null && clipboardSocketStatus == ClipboardSocketStatus.Connected)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Always closes any current connection before opening a new listener, so a fresh port is
        /// announced each time.
        /// </summary>
        public async Task QueueOpenSocketListener(string hostName)
        {
            LogManager.Instance.Write("In");
            await QueueCloseConnection();
            await socketQueue.Enqueue(() => OpenSocketListener(hostName));
            LogManager.Instance.Write("Out");
        }

        /// <summary>
        /// Waits until the queued close has finished.
        /// </summary>
        public async Task QueueCloseConnection()
        {
            LogManager.Instance.Write("In");
            await socketQueue.Enqueue(() => CloseConnection());
            LogManager.Instance.Write("Out");
        }

        #endregion Methods
    }
}
