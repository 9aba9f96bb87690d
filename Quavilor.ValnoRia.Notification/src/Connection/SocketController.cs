/*
 * Owns the file-share listeners and sockets and drives the connection lifecycle around the send
 * and receive code. QueueOpenSocketListener closes any old session, binds a data listener on a
 * system-chosen port, opens that port on the USB layer when USB is the connection type, and
 * announces it to the remote side; a 30-second timer raises ConnectionFailed if nobody connects.
 * When the data socket connects, a connection-check listener is opened the same way; its
 * connection raises Connected and starts a read whose end closes everything. Open and close steps
 * are queued on socketQueue.
 */
using Quavilor.Foundation.Diagnostics;
using Quavilor.ValnoRia.Connection.Usb;
using Quavilor.ValnoRia.Notification.Connection;
using Quavilor.ValnoRia.Notification.Data;
using Quavilor.ValnoRia.Notification.Managers;
using Quavilor.ValnoRia.Notification.Sender;
using Quavilor.ValnoRia.Settings;
using System;
using System.Threading.Tasks;
using Windows.Networking.Sockets;
using Windows.System.Threading;

namespace Quavilor.ValnoRia.Notification.Connection
{
    public partial class SocketController : BaseSocketController
    {
        /// <summary>
        /// Chunk size in bytes for file reads and socket loads.
        /// </summary>
        private const int DefaultBufferSize = 512000;
        /// <summary>
        /// Milliseconds the connection timer waits before raising ConnectionFailed, that is 30
        /// seconds.
        /// </summary>
        private const int SocketConnectionDelay = 30000;

        /// <summary>
        /// Created on first access of Instance.
        /// </summary>
        private static SocketController instance;
        private SocketStatus socketStatus;
        /// <summary>
        /// Data socket used by SendFile and ReceiveFile; IsSocketNull tests it together with
        /// socketListener.
        /// </summary>
        private StreamSocket socket;
        private StreamSocketListener socketListener;
        /// <summary>
        /// Second connection whose end is used to detect disconnection; see CheckSocketConnection.
        /// </summary>
        private StreamSocket connectionCheckSocket;
        private StreamSocketListener connectionCheckSocketListener;
        /// <summary>
        /// One-shot timer started when a listener opens and stopped when a connection arrives or
        /// the session closes.
        /// </summary>
        private ThreadPoolTimer socketConnectionTimer;
        /// <summary>
        /// Ports chosen by the system at bind time; they stay 0 until a bind reports its port, and
        /// CloseUsbPort skips 0.
        /// </summary>
        private int fileShareSocketPort;
        private int fileShareConnectionCheckSocketPort;
        /// <summary>
        /// Turns a CloseConnection call made while another is running into a log line;
        /// IsSocketClosing also reads it.
        /// </summary>
        private bool isClosingConnection;
        /// <summary>
        /// The Queue methods route every open and close step through this queue.
        /// </summary>
        private Quavilor.Threading.TaskQueue socketQueue = new Quavilor.Threading.TaskQueue(1);

        public static SocketController Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new SocketController();
                }
                return instance;
            }
        }

        public event EventHandler Connected;
        public event EventHandler ConnectionFailed;
        public event EventHandler<SocketCompletedEventArgs> Completed;
        public event EventHandler<SocketProgressChangedEventArgs> ProgressChanged;

        public SocketStatus SocketStatus
        {
            get
            {
                return socketStatus;
            }
            set
            {
                socketStatus = value;
            }
        }

        public string LocalHostName { get; private set; }

        /// <summary>
        /// Binds with an empty service name, so the system picks a free TCP port, then records it.
        /// The timer is started before binding and runs until a connection arrives or it fires.
        /// </summary>
        private async Task OpenConnectionCheckSocketListener()
        {
            LogManager.Instance.Write("(+)");

            socketStatus = SocketStatus.ConnectionCheckSocketConnecting;
            connectionCheckSocketListener = new StreamSocketListener();
            connectionCheckSocketListener.ConnectionReceived += OnConnectionCheckSocketConnectionReceived;

            StartSocketConnectionTimer();
            await connectionCheckSocketListener.BindServiceNameAsync(string.Empty);

            if (connectionCheckSocketListener.Information != null)
            {
                fileShareConnectionCheckSocketPort = int.Parse(connectionCheckSocketListener.Information.LocalPort);
                LogManager.Instance.Write($"{nameof(fileShareConnectionCheckSocketPort)} = {fileShareConnectionCheckSocketPort}");
            }

            // When opening the USB port fails, TryOpenUsbPort has already raised ConnectionFailed
            // and the port is not announced.
            if (TryOpenUsbPort(fileShareConnectionCheckSocketPort))
            {
                await SendSocketServerOpenedCommand(SocketServerType.FileShareConnectionCheck);
            }
        }

        private void OnConnectionCheckSocketConnectionReceived(StreamSocketListener sender, StreamSocketListenerConnectionReceivedEventArgs args)
        {
            LogManager.Instance.Write("(+)");

            StopSocketConnectionTimer();

            // A new check connection replaces any earlier one.
            if (connectionCheckSocket != null)
            {
                connectionCheckSocket.Dispose();
                connectionCheckSocket = null;
            }

            socketStatus = SocketStatus.ConnectionCheckSocketConnected;
            connectionCheckSocket = args.Socket;

            // Not awaited, so the read runs on while Connected is raised.
            CheckSocketConnection();
            OnConnected();
        }

        /// <summary>
        /// Waits for 4 bytes or the end of the stream on the check connection; whether the read
        /// returns or throws, the session is then closed through the queue, so any end of this read
        /// ends the whole connection.
        /// </summary>
        private async Task CheckSocketConnection()
        {
            bool isError = true;
            try
            {
                var buffer = new Windows.Storage.Streams.Buffer(4);
                await connectionCheckSocket.InputStream.ReadAsync(buffer, buffer.Capacity, Windows.Storage.Streams.InputStreamOptions.None);
                isError = false;
            }
            catch (Exception e)
            {
                LogManager.Instance.Write($"Socket was closed! : {e.ToString()}");
            }
            LogManager.Instance.Write($"isError : {isError.ToString()}");
            await QueueCloseConnection();
        }

        /// <summary>
        /// Same steps as OpenConnectionCheckSocketListener for the data listener; LocalHostName is
        /// stored before binding because the opened command sends it.
        /// </summary>
        private async Task OpenSocketListener(string hostName)
        {
            LogManager.Instance.Write("(+)");

            socketStatus = SocketStatus.Connecting;
            socketListener = new StreamSocketListener();
            socketListener.ConnectionReceived += OnSocketConnectionReceived;

            StartSocketConnectionTimer();
            LocalHostName = hostName;
            await socketListener.BindServiceNameAsync(string.Empty);

            if (socketListener.Information != null)
            {
                fileShareSocketPort = int.Parse(socketListener.Information.LocalPort);
                LogManager.Instance.Write($"{nameof(fileShareSocketPort)} = {fileShareSocketPort}");
            }

            if (TryOpenUsbPort(fileShareSocketPort))
            {
                await SendSocketServerOpenedCommand(SocketServerType.FileShare);
            }
        }

        private void StartSocketConnectionTimer()
        {
            LogManager.Instance.Write("(+)");

            // Fires once after SocketConnectionDelay unless cancelled first.
            socketConnectionTimer = ThreadPoolTimer.CreateTimer(SocketConnectionTimer_Tick, TimeSpan.FromMilliseconds(SocketConnectionDelay));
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
        /// No connection arrived in time: the timer is cleared and ConnectionFailed raised; sockets
        /// are not closed here.
        /// </summary>
        private void SocketConnectionTimer_Tick(ThreadPoolTimer timer)
        {
            LogManager.Instance.Write("(+)");

            StopSocketConnectionTimer();
            OnConnectionFailed();
        }

        private async Task SendSocketServerOpenedCommand(SocketServerType type)
        {
            await FlowSessionManager.Instance.SendFlowMessage(
                new SendSocketServerOpenedCommand(type, LocalHostName, GetSocketServerOpenedPort(type)));
        }

        private int GetSocketServerOpenedPort(SocketServerType type)
        {
            if (type == SocketServerType.FileShareConnectionCheck)
            {
                return this.fileShareConnectionCheckSocketPort;
            }
            else
            {
                return fileShareSocketPort;
            }
        }

        /// <summary>
        /// The new data connection replaces any earlier socket, then the check listener is queued;
        /// Connected is raised only when the check connection arrives.
        /// </summary>
        private async void OnSocketConnectionReceived(StreamSocketListener sender, StreamSocketListenerConnectionReceivedEventArgs args)
        {
            LogManager.Instance.Write("(+)");

            StopSocketConnectionTimer();

            if (socket != null)
            {
                socket.Dispose();
                socket = null;
            }

            socketStatus = SocketStatus.Connected;
            socket = args.Socket;

            await QueueOpenConnectionCheckSocketListener();
        }

        /// <summary>
        /// Shuts down in a fixed order: timer, USB ports, both listeners, both sockets, then
        /// pending store and load operations, moving the status from Disconnecting to Disconnected.
        /// If a step throws, the data socket and listener fields are still set to null so
        /// IsSocketNull reports the session as gone; the guard flag is cleared either way.
        /// </summary>
        private async Task CloseConnection()
        {
            if (isClosingConnection == false)
            {
                isClosingConnection = true;
                LogManager.Instance.Write("(+)");
                try
                {
                    StopSocketConnectionTimer();

                    socketStatus = SocketStatus.Disconnecting;
                    TryCloseUsbPort();
                    await DisposeSocketListener();
                    await DisposeConnectionCheckSocketListener();

                    DisposeSocket();
                    DisposeConnectionCheckSocket();

                    socketStatus = SocketStatus.Disconnected;
                    CancelDataWriterStoreOperation();
                    CancelDataReaderLoadOperation();
                }
                catch (Exception e)
                {
                    LogManager.Instance.Write($"Exception : {e.Message}");
                    socket = null;
                    socketListener = null;
                }

                isClosingConnection = false;
            }
            else
            {
                LogManager.Instance.Write($"Already closing sockets...");
            }
        }

        /// <summary>
        /// Cancels pending accepts before disposing, then waits 200 ms before clearing the field.
        /// </summary>
        private async Task DisposeSocketListener()
        {
            if (socketListener == null)
            {
                return;
            }

            LogManager.Instance.Write(LOG_IN);
            await socketListener.CancelIOAsync();
            socketListener.Dispose();
            await Task.Delay(200);
            socketListener = null;
        }

        private async Task DisposeConnectionCheckSocketListener()
        {
            if (connectionCheckSocketListener == null)
            {
                return;
            }

            LogManager.Instance.Write(LOG_IN);
            await connectionCheckSocketListener.CancelIOAsync();
            connectionCheckSocketListener.Dispose();
            await Task.Delay(200);
            connectionCheckSocketListener = null;
        }

        private void DisposeSocket()
        {
            if (socket == null)
            {
                return;
            }

            LogManager.Instance.Write("(+)");
            socket.Dispose();
            socket = null;
        }

        private void DisposeConnectionCheckSocket()
        {
            if (connectionCheckSocket == null)
            {
                return;
            }

            LogManager.Instance.Write("(+)");
            connectionCheckSocket.Dispose();
            connectionCheckSocket = null;
        }

        private bool OpenUsbPort(int port)
        {
            LogManager.Instance.Write($"{port}");

            // Registers a listening TCP entry for the port with the connectivity wrapper and
            // returns its result.
            ConnectivityInfo connectivityInfo = new ConnectivityInfo(CONN_TYPE.CONN_LISTEN, CONN_PROTO.CONN_PROTO_TCP, port);
            return ConnectivityWrapper.Instance.OpenConnection(ref connectivityInfo);
        }

        private void CloseUsbPort(int port)
        {
            if (port != 0)
            {
                LogManager.Instance.Write($"{port}");
                ConnectivityWrapper.Instance.CloseConnection(port);
            }
        }

        /// <summary>
        /// Connection types other than USB need no port opening and count as success.
        /// </summary>
        private bool TryOpenUsbPort(int port)
        {
            if (ValnoRiaSettings.ValnoRiaConnectionType != ValnoRiaConnectionType.Usb)
            {
                return true;
            }

            if (OpenUsbPort(port) == false)
            {
                LogManager.Instance.Write($"USB open port failed");
                OnConnectionFailed();

                return false;
            }

            return true;
        }

        private void TryCloseUsbPort()
        {
            if (ValnoRiaSettings.ValnoRiaConnectionType != ValnoRiaConnectionType.Usb)
            {
                return;
            }

            CloseUsbPort(fileShareConnectionCheckSocketPort);
            CloseUsbPort(fileShareSocketPort);
        }

        /// <summary>
        /// True only after both connections: the data socket exists and the check connection has
        /// set ConnectionCheckSocketConnected.
        /// </summary>
        public bool IsConnected()
        {
            LogManager.Instance.Write("(+)");
            return (socket != null && socketStatus == SocketStatus.ConnectionCheckSocketConnected);
        }

        /// <summary>
        /// The listener is part of the test, so a transfer loop stops as soon as CloseConnection
        /// clears either field.
        /// </summary>
        private bool IsSocketNull()
        {
            return socketListener == null || socket == null;
        }

        private bool IsSocketClosing()
        {
            return IsSocketNull() || isClosingConnection;
        }

        /// <summary>
        /// Closes any previous session before the new listener is opened, both through the queue.
        /// </summary>
        public async Task QueueOpenSocketListener(string hostName)
        {
            LogManager.Instance.Write(LOG_IN);
            await QueueCloseConnection();
            await socketQueue.Enqueue(() => OpenSocketListener(hostName));
            LogManager.Instance.Write(LOG_OUT);
        }

        public async Task QueueOpenConnectionCheckSocketListener()
        {
            LogManager.Instance.Write(LOG_IN);
            await socketQueue.Enqueue(() => OpenConnectionCheckSocketListener());
            LogManager.Instance.Write(LOG_OUT);
        }

        public async Task QueueCloseConnection()
        {
            LogManager.Instance.Write(LOG_IN);
            await socketQueue.Enqueue(() => CloseConnection());
            LogManager.Instance.Write(LOG_OUT);
        }

        private void OnConnected()
        {
            Connected?.Invoke(this, null);
        }

        private void OnConnectionFailed()
        {
            ConnectionFailed?.Invoke(this, null);
        }

        private void OnCompleted(
            string groupId,
            System.Collections.Generic.List<DataContracts.ShareContentsDataContract> shareContents,
            string lastFileShareId,
            FileShareStatus lastFileShareStatus,
            int remoteRemainCount,
            FileShareFailedReason failedReason)
        {
            // fileShareId == lastFileShareId is last completed content
            Completed?.Invoke(this, new SocketCompletedEventArgs(groupId, shareContents, lastFileShareId, lastFileShareStatus, remoteRemainCount, failedReason));
        }

        /// <summary>
        /// Reports the last handled file's id and status as the last file of the group.
        /// </summary>
        private void OnCompleted(
            SocketFileTransferData fileData,
            System.Collections.Generic.List<DataContracts.ShareContentsDataContract> shareContents,
            int remoteRemainCount,
            FileShareFailedReason failedReason)
        {
            // fileShareId == lastFileShareId is last completed content
            Completed?.Invoke(this, new SocketCompletedEventArgs(fileData.GroupId, shareContents, fileData.FileProgressData.Id, fileData.FileProgressData.GetStatus(), remoteRemainCount, failedReason));
        }

        /// <summary>
        /// Builds one progress event and decides whether to publish it. During Sending or Receiving
        /// it is raised only if the whole percentage moved, a command must be sent or the file is
        /// complete; in any other status it is always raised. Command forwarding happens regardless
        /// of that filter.
        /// </summary>
        private void OnProgressChanged(
            SocketFileTransferData fileData,
            bool needToSendStartCommand = false,
            bool needToSendCompletedCommand = false,
            long offset = 0)
        {
            var needToSendEvent = new SocketProgressChangedEventArgs(fileData.FileName, fileData.FilePath, fileData.GroupId, fileData.FileProgressData)
                .SetContentType(fileData.ContentType)
                .SetOffset(offset)
                .SetNeedToSendStartCommand(needToSendStartCommand)
                .SetNeedToSendCompletedCommand(needToSendCompletedCommand);

            // Package and folder data are attached only when they carry a non-empty id.
            if (!string.IsNullOrEmpty(fileData.PackageProgressData?.Id))
            {
                needToSendEvent.SetPackageProgressData(fileData.PackageProgressData);
            }

            if (!string.IsNullOrEmpty(fileData.FolderProgressData?.Id))
            {
                needToSendEvent.SetFolderProgressData(fileData.FolderProgressData);
            }

            var fileProgressDataStatus = fileData.FileProgressData.GetStatus();
            if (fileProgressDataStatus == FileShareStatus.Sending ||
                fileProgressDataStatus == FileShareStatus.Receiving)
            {
                if (NeedUpdate(fileData.FileProgressData) || NeedToSendCommand(needToSendEvent) || FileTransferCompleted(fileData.FileProgressData))
                {
                    ProgressChanged?.Invoke(this, needToSendEvent);
                }

                TrySendingSocketTransferMessage(needToSendEvent);
            }
            else
            {
                ProgressChanged?.Invoke(this, needToSendEvent);
                TrySendingSocketTransferMessage(needToSendEvent);
            }
        }

        /// <summary>
        /// Compares whole percentages computed with integer division, so Math.Round does not change
        /// them. Example: total 1000, previous 250 and completed 259 give 25 vs 25, no update;
        /// completed 260 gives 26. With no total or no completed bytes it returns true.
        /// </summary>
        private bool NeedUpdate(Data.FileTransferProgressData progressData)
        {
            if (progressData.TotalBytes > 0 && progressData.CompletedBytes > 0)
            {
                int prevCompleted = (int)Math.Round(Convert.ToDouble((progressData.PreviousCompletedBytes * 100) / progressData.TotalBytes));
                int curCompleted = (int)Math.Round(Convert.ToDouble((progressData.CompletedBytes * 100) / progressData.TotalBytes));

                if (prevCompleted >= curCompleted)
                {
                    return false;
                }
            }

            return true;
        }

        private bool NeedToSendCommand(SocketProgressChangedEventArgs args)
        {
            return (args.NeedToSendStartCommand || args.NeedToSendCompletedCommand);
        }

        private bool FileTransferCompleted(Data.FileTransferProgressData fileProgressData)
        {
            return (fileProgressData.TotalBytes == fileProgressData.CompletedBytes);
        }

        /// <summary>
        /// Only events flagged for a start or completed command are passed to
        /// ShareManager.SendSocketTransferMessage.
        /// </summary>
        private async Task TrySendingSocketTransferMessage(SocketProgressChangedEventArgs args)
        {
            if (!NeedToSendCommand(args))
            {
                return;
            }

            await ShareManager.Instance.SendSocketTransferMessage(args);
        }
    }
}
