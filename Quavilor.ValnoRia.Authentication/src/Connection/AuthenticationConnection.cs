/*
 * Manages one stream-socket connection. Connect creates a StreamSocket and connects it, then
 * starts a receive loop. The loop reads frames made of a 2-byte tag, a 2-byte byte-reversed length
 * and a value, and raises Received with the bytes TlvData builds from them. State lives in the
 * inherited IsConnecting and IsConnected flags plus needDisconnect: Dispose resets them and tears
 * down the pending connect, the writer and the socket, and code still in flight checks them
 * afterwards. Failures map HRESULTs to a DisconnectionReason and raise Disconnected, and an
 * ElementNotFound failure on a first attempt is retried once.
 */
using Quavilor.Foundation.Diagnostics;
using Quavilor.ValnoRia.Connection;
using Quavilor.ValnoRia.Settings;
using System;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Networking;
using Windows.Networking.Sockets;
using Windows.Storage.Streams;
using Windows.System.Threading;

namespace Quavilor.ValnoRia.Authentication.Connection
{
    /// <summary>
    /// One instance holds at most one Socket and one writer at a time; Dispose sets both back to
    /// null so a later Connect starts fresh.
    /// </summary>
    public sealed class AuthenticationConnection : ConnectionBase
    {
        /// <summary>
        /// Labels passed to GetBytes; NeedFinishGetBytes compares them to decide whether a short
        /// read ends receiving (Tag, Length) or is accepted (Value).
        /// </summary>
        private const string TagType = "Tag";
        private const string LengthType = "Length";
        private const string ValueType = "Value";

        /// <summary>
        /// HRESULTs compared with (uint)ex.HResult. ElementNotFound triggers one retry and
        /// TaskCanceled suppresses the Disconnected event; the two Disconnected codes only change
        /// what Receive logs.
        /// </summary>
        internal const uint ErrorCode_UnpairedFromCompanionDevice = 0x80072743;    // 2147952451
        internal const uint ErrorCode_PairingBleFailed = 0x8007274A;                   // 2147952458
        internal const uint ErrorCode_PairingBleFailed_2 = 0x8007277C;                 // 2147952508
        internal const uint ErrorCode_ElementNotFound = 0x80070490;                // 2147943568
        internal const uint ErrorCode_NoMoreData = 0x80070103;                     // 2147942659
        internal const uint ErrorCode_TaskCanceled = 0x8013153B;                   // 2148734267
        internal const uint ErrorCode_DisconnectedByPC = 0x800703E3;               // 2147943395
        internal const uint ErrorCode_DisconnectedByModule = 0x80004003;           // 2147500035

        /// <summary>
        /// Created on the first send and reused for later ones; Dispose detaches it and sets it to
        /// null.
        /// </summary>
        private DataWriter writer;
        /// <summary>
        /// Set by Dispose through ResetConnectionStatus and cleared by StartConnecting;
        /// CompleteConnect checks it to tear down a connect that finished after Dispose was called.
        /// </summary>
        private bool needDisconnect;
        /// <summary>
        /// Non-null only while ConnectSocketAsync awaits, so Dispose can cancel a connect that is
        /// still in progress.
        /// </summary>
        private IAsyncAction connectAsyncAction;

        /// <summary>
        /// Also raised again when Connect is called on an instance that is already connected.
        /// </summary>
        public event EventHandler<ConnectedEventArgs> Connected;

        public event EventHandler<DisconnectedEventArgs> Disconnected;

        public event EventHandler<ReceivedEventArgs> Received;

        public HostName LocalHostName { get; private set; }

        public HostName RemoteHostName { get; private set; }

        public StreamSocket Socket { get; private set; }

        /// <summary>
        /// Set each time receiving starts; PairingBleFailed measures the time since this moment.
        /// </summary>
        public DateTime LastConnectedTime { get; private set; }

        public AuthenticationConnection()
        {
        }

        /// <summary>
        /// Runs as async void, so every exception inside the try becomes a Disconnected event, a
        /// retry or nothing, and never reaches the caller.
        /// </summary>
        public async void Connect(HostName hostName, string serviceName, SocketProtectionLevel socketProtectionLevel, bool isKeepAlive, bool isRetry = false)
        {
            var connectionModel = StreamSocketConnectionModel.Create(hostName, serviceName, socketProtectionLevel);
            try
            {
                InitializeForConnect(hostName, serviceName, isKeepAlive);

                // This return skips the FinishConnecting at the end, so an attempt already in
                // progress keeps its IsConnecting flag.
                if(AlreadyConnectingOrConnected())
                {
                    return;
                }

                StartConnecting();

                // IsPossibleToConnect resets IsConnecting itself, because this return also skips
                // the final FinishConnecting.
                if (!IsPossibleToConnect(hostName))
                {
                    return;
                }

                // Socket is assigned here and nulled in DisposeSocket under the same lock.
                lock (this)
                {
                    Socket = new StreamSocket();
                }

                LogManager.Instance.WriteDeviceName(hostName.DisplayName);
                await ConnectSocketAsync(connectionModel);
                CompleteConnect(Socket.Information.LocalAddress, Socket.Information.RemoteHostName);
            }
            catch (Exception ex)
            {
                ProcessAfterConnectException(ex, connectionModel, isKeepAlive, isRetry);
            }
            FinishConnecting();
        }

        internal void InitializeForConnect(HostName hostName, string serviceName, bool isKeepAlive)
        {
            LogManager.Instance.WriteServiceName(serviceName);

            LocalHostName = hostName;
            IsKeepAlive = isKeepAlive;
        }

        private bool AlreadyConnectingOrConnected()
        {
            if (IsConnecting)
            {
                LogManager.Instance.Write("Connecting...");
                return true;
            }
            else if (IsConnected)
            {
                LogManager.Instance.Write("Connected");
                OnConnected();
                return true;
            }

            return false;
        }

        private void StartConnecting()
        {
            IsConnecting = true;
            needDisconnect = false;
        }

        private void FinishConnecting()
        {
            IsConnecting = false;
        }

        private bool IsPossibleToConnect(HostName hostName)
        {
            if (hostName == null)
            {
                OnDisconnected(DisconnectionReason.NotPaired);
                FinishConnecting();
                return false;
            }

            return true;
        }

        private async Task ConnectSocketAsync(StreamSocketConnectionModel connectionModel)
        {
            // Stored so CancelConnectAsyncAction can cancel it; cleared once the await completes
            // without an exception.
            connectAsyncAction = connectionModel.GetConnectAsyncAction(Socket);
            await connectAsyncAction;
            connectAsyncAction = null;
        }

        /// <summary>
        /// If Dispose ran while the connect was awaited, needDisconnect is true and the new
        /// connection is closed without raising Connected.
        /// </summary>
        internal void CompleteConnect(HostName localHostName, HostName remoteHostName)
        {
            SetHostName(localHostName, remoteHostName);

            if (needDisconnect)
            {
                Dispose();
                FinishConnecting();
                return;
            }

            StartReceive();
            LogManager.Instance.Write("Completed");
        }

        private void SetHostName(HostName localHostName, HostName remoteHostName)
        {
            LocalHostName = localHostName;
            RemoteHostName = remoteHostName;
        }

        private void StartReceive()
        {
            // IsConnected is set before Receive starts, so the exit check in Receive treats the
            // connection as live; Receive is async void and hands control back here at its first
            // await.
            IsConnected = true;
            StartKeepAliveTimer();
            Receive();
            OnConnected();

            LastConnectedTime = DateTime.Now;
        }

        /// <summary>
        /// Example: a first attempt failing with ElementNotFound schedules Retry with isRetry true;
        /// if that attempt fails the same way, Disconnected is raised with ConnectException. A
        /// TaskCanceled failure raises nothing.
        /// </summary>
        internal void ProcessAfterConnectException(Exception ex, StreamSocketConnectionModel connectionModel, bool isKeepAlive, bool isRetry)
        {
            DisconnectionReason disconnectionReason = LogAndGetDisconnectionReason(ex);

            if (!isRetry && (uint)ex.HResult == ErrorCode_ElementNotFound)
            {
                Retry(connectionModel, isKeepAlive);
            }
            else if ((uint)ex.HResult != ErrorCode_TaskCanceled)
            {
                OnDisconnected(disconnectionReason);
            }
        }

        private DisconnectionReason LogAndGetDisconnectionReason(Exception ex)
        {
            LogManager.Instance.Write("Exception = " + ex.HResult.ToString("X"));
            LogManager.Instance.Write("Exception = " + ex.Message);

            // Only the Unpaired and PairingBleFailed codes get their own reason; every other
            // HRESULT, listed here or not, maps to ConnectException.
            switch ((uint)ex.HResult)
            {
                case ErrorCode_UnpairedFromCompanionDevice:
                    LogManager.Instance.Write("Exception - *** Unpaired from the companion device. (Exception from HRESULT: 0x80072743)");
                    return DisconnectionReason.Unpaired;

                case ErrorCode_PairingBleFailed:
                case ErrorCode_PairingBleFailed_2:
                    LogManager.Instance.Write("Exception - *** Pairing ble is failed. (Exception from HRESULT: 0x8007274A)");
                    return DisconnectionReason.PairingBleFailed;

                case ErrorCode_ElementNotFound:
                    LogManager.Instance.Write("Exception - *** Please verify that you are running the BluetoothRfcommChat server.");
                    LogManager.Instance.Write("Exception - *** Element not found. (Exception from HRESULT: 0x80070490)");
                    break;

                case ErrorCode_NoMoreData:
                    LogManager.Instance.Write("Exception - *** No more data is available. (Exception from HRESULT: 0x80070103)");
                    break;

                case ErrorCode_TaskCanceled:
                    LogManager.Instance.Write("Exception - *** Task canceled. (Exception from HRESULT: 0x8013153B)");
                    break;
            }

            return DisconnectionReason.ConnectException;
        }

        private void Retry(StreamSocketConnectionModel connectionModel, bool isKeepAlive)
        {
            // Reconnects with the same host, service and protection level one second later on a
            // thread-pool timer, passing isRetry true so the chain stops after this attempt.
            ThreadPoolTimer.CreateTimer((timer) =>
            {
                Connect(connectionModel.RemoteHostName, connectionModel.RemoteServiceName, connectionModel.ProtectionLevel, isKeepAlive, true);

            }, TimeSpan.FromSeconds(1));
        }

        /// <summary>
        /// Any send failure disposes the whole connection but raises no Disconnected event from
        /// here.
        /// </summary>
        public override async Task SendPacketAsync(byte[] packet)
        {
            try
            {
                LogManager.Instance.Write("(+)");

                if (writer == null)
                {
                    writer = new DataWriter(Socket.OutputStream);
                }

                writer.WriteBytes(packet);
                await writer.StoreAsync();
                LogKeepAlivePacket(packet);

                LogManager.Instance.Write("StoreAsync Completed");
            }
            catch (Exception ex)
            {
                LogManager.Instance.Write("Exception : " + ex.Message);
                Dispose();
            }
        }

        /// <summary>
        /// Reads packet[0] and packet[1], so with keep-alive on a packet must hold at least two
        /// bytes; only packets starting 0xFF 0xFE are logged.
        /// </summary>
        internal void LogKeepAlivePacket(byte[] packet)
        {
            if(IsKeepAlive == false)
            {
                return;
            }
            
            if (packet[0] == 0xFF && packet[1] == 0xFE)
            {
                LogManager.Instance.Write("Keep alive packet is sent.");
            }
        }

        /// <summary>
        /// Each pass reads one frame: 2-byte tag, 2-byte length, then a value of that length. A
        /// fresh DataReader is attached to the input stream for each pass and detached afterwards,
        /// so the next reader can use the same stream.
        /// </summary>
        internal async void Receive()
        {
            LogManager.Instance.Write("(+)");
            DataReader reader = null;
            try
            {
                while (true)
                {
                    // Dispose nulls Socket, which stops the loop between frames.
                    if(Socket == null)
                    {
                        break;
                    }

                    reader = new DataReader(Socket.InputStream);

                    (uint tagSize, byte[] tagBytes) = await GetTagBytes(reader);
                    // A short tag read has already disposed the connection and raised Disconnected
                    // in ProcessZeroTagSize, so this returns without running the disconnect
                    // handling at the end.
                    if (tagBytes == null)
                    {
                        return;
                    }
                    // When this check returns false the frame is read no further; the reader is
                    // detached and the loop waits for the next tag.
                    if (IsPacketRemainedAfterRemoveKeepAlivePacket(tagBytes) == false)
                    {
                        reader.DetachStream();
                        continue;
                    }

                    (uint lengthSize, byte[] lengthBytes) = await GetLengthBytes(reader);
                    if (lengthBytes == null)
                    {
                        return;
                    }

                    (uint valueSize, byte[] valueBytes) = await GetValueBytes(reader, GetValueLength((byte[])lengthBytes.Clone()));

                    // lengthBytes still has its received byte order here, because GetValueLength
                    // reverses its argument in place and was given a clone.
                    var tlvData = new TlvData().SetTag(tagSize, tagBytes).SetLength(lengthSize, lengthBytes).SetValue(valueSize, valueBytes);
                    reader.DetachStream();
                    OnCompleted(tlvData.GetTlv());
                }
            }
            catch (Exception ex)
            {
                // Each branch only chooses the log line; the disconnect handling below runs in
                // every case.
                switch((uint)ex.HResult)
                {
                    case ErrorCode_DisconnectedByPC:
                        LogManager.Instance.Write("Exception - Disconnected by PC");
                        break;

                    case ErrorCode_DisconnectedByModule:
                        LogManager.Instance.Write("Exception - Disconnected by Module.");
                        break;

                    default:
                        LogManager.Instance.Write("Exception : " + ex.Message);
                        break;
                }
            }

            reader?.DetachStream();

            // Only a connection still marked connected is disposed and reported; after Dispose has
            // run elsewhere IsConnected is false, so no second Disconnected event is raised.
            if (IsConnected)
            {
                Dispose();
                OnDisconnected(DisconnectionReason.NormalDisconnection);
            }
        }

        private async Task<(uint, byte[])> GetTagBytes(DataReader reader)
        {
            return await GetBytes(reader, 2, TagType);
        }

        private async Task<(uint, byte[])> GetLengthBytes(DataReader reader)
        {
            return await GetBytes(reader, 2, LengthType);
        }

        private async Task<(uint, byte[])> GetValueBytes(DataReader reader, ushort count)
        {
            return await GetBytes(reader, count, ValueType);
        }
  
        /// <summary>
        /// LoadAsync can return fewer bytes than asked for when the stream ends. A short Tag or
        /// Length read ends receiving and yields (0, null); a short Value read returns only what
        /// arrived, e.g. asking for 10 and loading 4 gives (4, a 4-byte array).
        /// </summary>
        private async Task<(uint, byte[])> GetBytes(DataReader reader, uint count, string type)
        {
            uint size = await reader.LoadAsync(count);
            if (size < count)
            {
                if (NeedFinishGetBytes(type))
                {
                    return (0, null);
                }
            }

            var bytes = new byte[size];
            reader.ReadBytes(bytes);

            return (size, bytes);
        }

        internal bool NeedFinishGetBytes(string type)
        {
            if(type == TagType)
            {
                ProcessZeroTagSize();
                return true;
            }
            else if(type == LengthType)
            {
                ProcessZeroLengthSize();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Reverses the array in place and decodes it with BitConverter, so on a little-endian host
        /// the bytes are read big-endian: {0x01, 0x02} becomes {0x02, 0x01} and yields 258
        /// (0x0102). The maximum is 65535.
        /// </summary>
        internal ushort GetValueLength(byte[] lengthBytes)
        {
            Array.Reverse(lengthBytes, 0, lengthBytes.Length);
            ushort valueLength = BitConverter.ToUInt16(lengthBytes, 0);
            LogManager.Instance.Write("length : " + valueLength.ToString());
            return valueLength;
        }

        /// <summary>
        /// Also runs when the stream has ended and the tag read loads zero bytes. Dispose runs
        /// first, so IsConnected is already false when handlers receive the event.
        /// </summary>
        internal void ProcessZeroTagSize()
        {
            LogManager.Instance.Write("Tag size is zero");
            Dispose();
            if(PairingBleFailed())
            {
                OnDisconnected(DisconnectionReason.PairingBleFailed);
            }
            else
            {
                OnDisconnected(DisconnectionReason.NormalDisconnection);
            }
        }

        private bool PairingBleFailed()
        {
            if (ValnoRiaSettings.ValnoRiaConnectionType == ValnoRiaConnectionType.Bluetooth)
            {
                // On a Bluetooth connection, an end of stream that comes less than one second
                // after connecting is reported as a BLE pairing failure.
                var lapse = DateTime.Now.Ticks - LastConnectedTime.Ticks;
                var timeSpan = TimeSpan.FromTicks(lapse);
                return timeSpan.TotalSeconds < 1;
            }

            return false;
        }

        internal void ProcessZeroLengthSize()
        {
            LogManager.Instance.Write("Length size is zero");
            Dispose();
            OnDisconnected(DisconnectionReason.NormalDisconnection);
        }

        private void OnConnected()
        {
            LogManager.Instance.Write("(+)");

            Connected?.Invoke(this, new ConnectedEventArgs(LocalHostName, RemoteHostName));
        }

        private void OnDisconnected(DisconnectionReason reason)
        {
            LogManager.Instance.Write("Reason : " + reason.ToString());

            Disconnected?.Invoke(this, new DisconnectedEventArgs(LocalHostName, RemoteHostName, reason));
        }

        internal void OnCompleted(byte[] bytes)
        {
            LogManager.Instance.Write("(+)");

            Received?.Invoke(this, new ReceivedEventArgs(LocalHostName, RemoteHostName, bytes));
        }

        /// <summary>
        /// Resets the flags first so any awaiting Connect or Receive sees the connection as closed,
        /// then cancels a pending connect, stops the keep-alive timer, detaches the writer and
        /// disposes the socket. Each teardown step catches and logs its own exception, so one
        /// failure does not skip the rest.
        /// </summary>
        public override void Dispose()
        {
            LogManager.Instance.Write("(+)");

            ResetConnectionStatus();

            CancelConnectAsyncAction();
            StopTimerAndDisposeWriter();
            DisposeSocket();
        }

        internal void ResetConnectionStatus()
        {
            IsConnecting = false;
            IsConnected = false;
            // Makes a connect that completes later tear itself down in CompleteConnect.
            needDisconnect = true;
        }

        private void CancelConnectAsyncAction()
        {
            try
            {
                if (connectAsyncAction != null)
                {
                    connectAsyncAction.Cancel();
                    connectAsyncAction = null;
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.Write("_connectAsyncAction Exception : " + ex.Message);
            }
        }

        private void StopTimerAndDisposeWriter()
        {
            try
            {
                StopKeepAliveTimer();

                if (writer != null)
                {
                    writer.DetachStream();
                    writer = null;
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.Write("DataWriter Exception : " + ex.Message);
            }
        }

        private void DisposeSocket()
        {
            try
            {
                lock (this)
                {
                    if (Socket != null)
                    {
                        Socket.Dispose();
                        Socket = null;
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.Write("Socket Exception : " + ex.Message);
            }
        }

        internal void SetIsConnecting()
        {
            IsConnecting = true;
        }

        internal void SetIsConnected()
        {
            IsConnected = true;
        }

        internal void SetNeedDisconnect(bool isTrue)
        {
            needDisconnect = isTrue;
        }
    }
}
