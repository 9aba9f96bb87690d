/*
 * Keeps one notification channel open to a remote device, either over Bluetooth or over a socket
 * to a host name for Wi-Fi and USB. It reads length-prefixed packets from the channel and
 * reconnects within limits when the channel drops. Start resolves the target, connects, and calls
 * StartReceive, which creates the writer, raises Connected and runs the ReceivePacket loop that
 * passes each complete frame to PacketReady. A failed send, a failed connect or a remote closure
 * calls Dispose and then Reconnect, which counts attempts and elapsed time and drives
 * ThreadPoolTimer ticks. Bluetooth ticks call Start directly; other connection types first run a
 * UDP device search, whose DeviceFound handler calls Start. Stop clears needRetry and sets
 * needDisconnect, which Start checks after its awaits, and socket creation and disposal both lock
 * on this instance.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using Quavilor.Devices.Bluetooth;
using Quavilor.Foundation.Diagnostics;
using Quavilor.ValnoRia.Connection;
using Quavilor.ValnoRia.Connection.Udp;
using Quavilor.ValnoRia.Settings;
using Quavilor.ValnoRia.Settings.Authentication;
using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.Rfcomm;
using Windows.Devices.Enumeration;
using Windows.Networking;
using Windows.Networking.Sockets;
using Windows.Security.Authentication.Web;
using Windows.Storage.Streams;
using Windows.System.Threading;

namespace Quavilor.ValnoRia.Notification.Connection
{
    public partial class NotificationConnection : ConnectionBase
    {
        #region Fields

        /// <summary>
        /// Connected socket shared by sending, receiving and disposal. Start creates it under
        /// lock(this) only when it is null, and DisposeSocket disposes it under the same lock.
        /// </summary>
        private Windows.Networking.Sockets.StreamSocket socket;

        /// <summary>
        /// Created on the socket's output stream only in StartReceive, so a non-null writer marks a
        /// completed connection; reconnectionTimer_Tick stops retrying when it sees one.
        /// </summary>
        private Windows.Storage.Streams.DataWriter writer;

        /// <summary>
        /// Here this provider is only stopped and cleared during disposal; nothing in these members
        /// assigns it.
        /// </summary>
        private Windows.Devices.Bluetooth.Rfcomm.RfcommServiceProvider rfcommProvider;

        /// <summary>
        /// Disposed and cleared as soon as OnConnectionReceived accepts a socket, so at most one
        /// incoming connection is taken per listener.
        /// </summary>
        private Windows.Networking.Sockets.StreamSocketListener socketListener;

        /// <summary>
        /// The constructor's UUID text is kept as given because the Bluetooth service name is built
        /// by wrapping it in braces.
        /// </summary>
        private string serviceUuidstring;
        private Guid serviceUuid;

        private string macOrHostName;

        /// <summary>
        /// True only between a Start call and Stop. Reconnect and every timer tick give up when it
        /// is false, so a stopped connection never schedules new attempts.
        /// </summary>
        private bool needRetry = false;

        /// <summary>
        /// Set by Stop and cleared at the start of each Start call. Start and the Bluetooth lookup
        /// test it after each await, so a Stop during a connect abandons that attempt.
        /// </summary>
        private bool needDisconnect = false;

        /// <summary>
        /// An HRESULT compared against exceptions from the receive loop; only this code counts a
        /// receive failure as a remote disconnection that triggers a reconnect.
        /// </summary>
        private const uint ErrorCode_DisconnectedByRemote = 0x800704E3;
        /// <summary>
        /// Upper bound requested per LoadAsync call; with partial reads a call may return fewer
        /// bytes.
        /// </summary>
        private const int LoadBufferCountForReceivePacket = 5000;
        /// <summary>
        /// Size of the length prefix at the start of every frame.
        /// </summary>
        private const int LengthByteCount = 4;
        /// <summary>
        /// Reconnection stops once the stopwatch started by the first attempt passes 65 seconds,
        /// whatever the attempt count.
        /// </summary>
        private const long MaximumReconnectionTimeMilliSeconds = 65000L;
        /// <summary>
        /// With the check retryCount + 1 &gt; max, a Bluetooth connection gets at most six counted
        /// attempts, and other types get at most twelve.
        /// </summary>
        private const int BluetoothMaximumRetryCount = 6;
        private const int BluetoothReconnectionIntervalSeconds = 5;
        private const int OtherMaximumRetryCount = 12;
        private const int OtherReconnectionIntervalSeconds = 5;
        /// <summary>
        /// Delay before the first device search for Wi-Fi and USB reconnection.
        /// </summary>
        private const int AdvertisingIntervalSeconds = 1;
        private const int WifiAdvertisingMaxCount = 1;
        /// <summary>
        /// Watcher count passed to the USB device search; the Wi-Fi search passes a literal count
        /// instead.
        /// </summary>
        private const int UsbAdvertisingMaxCount = 4;

        /// <summary>
        /// Measures the time since the first attempt of the current reconnection round;
        /// ResetReconnectionData stops and resets it.
        /// </summary>
        private Stopwatch reconnectionStopwatch;
        /// <summary>
        /// Periodic timer that exists while a reconnection round is active; Reconnect returns early
        /// while it is set, so only one round runs at a time.
        /// </summary>
        private ThreadPoolTimer reconnectionTimer;
        /// <summary>
        /// One-shot timer used only for non-Bluetooth types, to start the first search and then the
        /// periodic timer.
        /// </summary>
        private ThreadPoolTimer delayedReconnectTimer;
        /// <summary>
        /// Counted attempts in the current round. Reconnect increments it only when it schedules a
        /// new timer; non-Bluetooth ticks increment it once per search.
        /// </summary>
        private int retryCount;

        public string MacOrHostName
        {
            get => macOrHostName;
            set => macOrHostName = value;
        }

        /// <summary>
        /// Static, so every instance shares it; StartSearchingDevice fills it from the
        /// authenticated device when it is null or empty.
        /// </summary>
        public static string DeviceId { get; set; }

        /// <summary>
        /// Static name logged when a connect starts; it is set from settings for Wi-Fi and USB and
        /// from the matched Bluetooth device.
        /// </summary>
        public static string DeviceName { get; set; }

        /// <summary>
        /// Static, set from the local address of the socket after each successful connect.
        /// </summary>
        public static string LocalHostName { get; set; }

        /// <summary>
        /// Chooses the Bluetooth or non-Bluetooth path for connecting, retry limits, timer
        /// intervals and device searching; Start overwrites it on every call.
        /// </summary>
        public ValnoRiaConnectionType ConnectionType { get; set; }
        
        #endregion

        #region Constructors

        /// <summary>
        /// Guid.Parse throws on text that is not a valid UUID, so construction fails before any
        /// connection state exists.
        /// </summary>
        public NotificationConnection(string serviceUuid)
        {
            this.serviceUuidstring = serviceUuid;
            this.serviceUuid = Guid.Parse(this.serviceUuidstring);
        }

        #endregion

        #region ConnectionBase members

        /// <summary>
        /// Writes the whole packet and flushes it with StoreAsync. Packets shorter than two bytes
        /// and calls made while the socket is null are dropped without any error.
        /// </summary>
        public override async Task SendPacketAsync(byte[] packet)
        {
            LogManager.Instance.Write("Length: " + packet.Length);

            try
            {
                if (packet.Length >= 2)
                {
                    if (socket != null)
                    {
                        writer.WriteBytes(packet);
                        await writer.StoreAsync();

                        // A packet starting with 0xFF 0xFE is only logged as a keep-alive when
                        // keep-alive is enabled; it is sent the same way as any other packet.
                        if (this.IsKeepAlive && packet[0] == 0xFF && packet[1] == 0xFE)
                        {
                            LogManager.Instance.Write("Keep alive packet is sent.");
                        }

                        LogManager.Instance.Write("SendData StoreAsync Completed");
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.Write("Exception : " + ex);
                // A failed write or store tears down the connection and then enters the
                // reconnection logic, which may refuse to retry if limits are exceeded or
                // needRetry is false.
                Dispose();
                Reconnect();
            }
        }

        #endregion NotificationConnection class - SendData

        #region Listener Events
        //IMPORTANT : There is problem with registering event in overriden method.
        //Therefore, register event in derived class.
        private void OnConnectionReceived(StreamSocketListener sender,
                                          StreamSocketListenerConnectionReceivedEventArgs args)
        {
            LogManager.Instance.Write("(+)");

            // The listener is released before the accepted socket is used, so later incoming
            // connections are not accepted.
            socketListener.Dispose();
            socketListener = null;

            socket = args.Socket;

            ReceivePacket();
        }

        #endregion Listener Events
        
        #region NotificationConnection class - Start / Stop

        #region Stop

        /// <summary>
        /// Stop clears needRetry before Dispose so no reconnection is scheduled, and sets
        /// needDisconnect so an in-flight Start abandons its result.
        /// </summary>
        public void Stop()
        {
            LogManager.Instance.Write("(+)");

            needRetry = false;
            needDisconnect = true;

            // Clears the attempt count and stopwatch so a later Start begins with a full retry
            // budget.
            ResetReconnectionData();

            //StopBluetoothService
            Dispose();

            //IMPORTANT
            //When the server stops, the client needs to retry when it disconnects.
            //Therefore, the clients need to be notified
            //And because the estimated sending data is no longer needed, it must be stopped.
            StopReconnectTimer();
        }

        #endregion Stop

        #region Dispose
        public event EventHandler Disconnected;
        /// <summary>
        /// Releases everything in a fixed order: UDP search subscription, keep-alive timer,
        /// connecting flag, listener event, native objects, and finally the connected flag. Dispose
        /// does not cancel the reconnection timers, so an active retry round keeps running after a
        /// failed attempt.
        /// </summary>
        public override void Dispose()
        {
            LogManager.Instance.Write("(+)");

            DeregisterUdpDeviceFoundEvent();
            this.StopKeepAliveTimer();

            ResetConnecting();

            // Only Stop and the timer paths cancel the reconnection timers; this teardown releases
            // the connection resources.
            ReleaseConnectionReceivedEvent();            
            DisposeInstances();
            
            // Done last so Disconnected is raised only after the socket and writer are already
            // released.
            ResetConnected();
        }

        private void ResetConnecting()
        {
            if (IsConnecting)
                IsConnecting = false;
        }
        
        private void DisposeInstances()
        {
            // The writer is detached and disposed before the socket, because the writer was
            // created on the socket's output stream.
            DisposeRfcommProvider();
            DisposeSocketListener();
            DisposeWriter();            
            DisposeSocket();
        }

        private void DisposeRfcommProvider()
        {
            try
            {
                if (rfcommProvider != null)
                {
                    LogManager.Instance.Write("StopAdvertising");
                    // Exceptions from stopping advertising are logged and swallowed so that the
                    // rest of the teardown still runs.
                    rfcommProvider.StopAdvertising();
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.Write(ex.Message);
            }

            rfcommProvider = null;
        }

        private void DisposeSocketListener()
        {
            try
            {
                if (socketListener != null)
                {
                    LogManager.Instance.Write("_socketListener.Dispose()");
                    socketListener.Dispose();
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.Write(ex.Message);
            }

            socketListener = null;
        }

        private void DisposeWriter()
        {
            try
            {
                if (writer != null)
                {
                    LogManager.Instance.Write("_writer.Dispose()");
                    // Detaching first keeps writer.Dispose from closing the socket's output
                    // stream; the socket itself is disposed in a separate step.
                    writer.DetachStream();
                    writer.Dispose();
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.Write(ex.Message);
            }

            writer = null;
        }

        private void DisposeSocket()
        {
            try
            {
                // Shares the lock with socket creation in Start, so a concurrent Start cannot hand
                // out a socket while it is being disposed.
                lock (this)
                {
                    if (this.socket != null)
                    {
                        LogManager.Instance.Write("_socket.Dispose()");
                        this.socket.Dispose();
                        this.socket = null;
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.Write(ex.Message);
            }

            this.socket = null;
        }

        /// <summary>
        /// Disconnected fires only on a change from connected to disconnected, so repeated Dispose
        /// calls raise it once per connection.
        /// </summary>
        private void ResetConnected()
        {
            if (IsConnected)
            {
                IsConnected = false;
                RaiseDisconnectedEvent();
            }
        }

        private void RaiseDisconnectedEvent()
        {
            Disconnected?.Invoke(this, null);
        }
        
        #endregion Dispose

        #endregion Start / Stop

        #region ReceivePacket
        /// <summary>
        /// The handler reads one frame from the reader and returns true if it consumed one. The
        /// stream position after the call decides how many bytes are removed from the buffer.
        /// </summary>
        public delegate Task<bool> MyEventHandler(BinaryReader br, string mac);
        public event MyEventHandler PacketReady;

        /// <summary>
        /// Runs as async void for the life of the socket and exits on end of stream or on any
        /// exception. Only a zero-length read or ErrorCode_DisconnectedByRemote count as a remote
        /// disconnection that leads to Dispose and Reconnect; other exceptions end the loop without
        /// reconnecting.
        /// </summary>
        private async void ReceivePacket()
        {
            LogManager.Instance.Write("(+)");

            // A working connection ends any reconnection timers still pending from earlier
            // attempts.
            this.StopReconnectTimer();

            DataReader reader = new DataReader(this.socket.InputStream);
            // With Partial, LoadAsync completes as soon as any bytes arrive instead of waiting for
            // all 5000 bytes.
            reader.InputStreamOptions = InputStreamOptions.Partial;
            bool remoteDisconnection = false;
            List<byte> packetBuffer = new List<byte>();

            while (true)
            {
                try
                {
                    uint size = await reader.LoadAsync(LoadBufferCountForReceivePacket);

                    // A completed load of zero bytes means the remote end closed the stream.
                    if (size == 0)
                    {
                        LogManager.Instance.Write("length is zero");
                        remoteDisconnection = true;
                        break;
                    }

                    byte[] buffer = new byte[size];
                    reader.ReadBytes(buffer);

                    // A chunk for which this helper returns false is discarded and never reaches
                    // the frame buffer.
                    if (!IsPacketRemainedAfterRemoveKeepAlivePacket(buffer))
                    {
                        continue;
                    }

                    // Bytes stay in packetBuffer across loop iterations, so a frame split over
                    // several reads is reassembled before parsing.
                    packetBuffer.AddRange(buffer);
                    await ParsePacket(packetBuffer);
                }
                catch (Exception ex)
                {
                    LogManager.Instance.Write(ex.StackTrace);

                    if ((uint)ex.HResult == ErrorCode_DisconnectedByRemote)
                    {
                        remoteDisconnection = true;
                        LogManager.Instance.Write("Client Disconnected Successfully");
                    }
                    
                    break;
                }
            }

            FinishReceivePacket(reader, remoteDisconnection);
        }

        /// <summary>
        /// Repeatedly hands the buffer to PacketReady while it holds at least one complete frame,
        /// removing the bytes each successful call read. When the handler returns false, the buffer
        /// is left untouched until more data arrives.
        /// </summary>
        private async Task ParsePacket(List<byte> buffer)
        {
            bool isParsing = false;

            do
            {
                if (IsVaildPacket(buffer) == false)
                {
                    break;
                }
                
                // The handler sees a copy of the whole buffer starting at the frame's length
                // prefix, so any trailing partial frame is visible to it but is not removed.
                using (MemoryStream memStream = new MemoryStream(buffer.ToArray()))
                using (BinaryReader br = new BinaryReader(memStream))
                {
                    //MACAddress
                    if (await this.PacketReady(br, this.macOrHostName))
                    {
                        isParsing = true;
                        // Only the bytes the handler actually read are removed. For example, if it
                        // reads one 300-byte frame from 450 buffered bytes, 150 bytes remain for
                        // the next pass.
                        buffer.RemoveRange(0, (int)memStream.Position);
                    }
                    else
                    {
                        isParsing = false;
                    }
                }
            } while (isParsing == true);
        }

        /// <summary>
        /// A frame is complete when the buffer holds at least the four prefix bytes and at least as
        /// many bytes as the prefix states. Example: prefix 00 00 01 2C gives 300, so 299 buffered
        /// bytes are not enough.
        /// </summary>
        private bool IsVaildPacket(List<byte> buffer)
        {
            if (buffer.Count == 0)
            {
                return false;
            }

            byte[] currentBytes = buffer.ToArray();
            if (currentBytes.Length < LengthByteCount)
            {
                return false;
            }

            int bufferLength = GetBufferLength(currentBytes);
            if (currentBytes.Length < bufferLength)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Reverses the first four bytes before BitConverter.ToInt32, which on a little-endian host
        /// reads the prefix as big-endian. Example: 00 00 00 0A becomes 10.
        /// </summary>
        private int GetBufferLength(byte[] currentBytes)
        {
            var lengthBytes = new byte[LengthByteCount];
            Array.Copy(currentBytes, lengthBytes, LengthByteCount);
            Array.Reverse(lengthBytes);

            return BitConverter.ToInt32(lengthBytes, 0);
        }

        private void FinishReceivePacket(DataReader reader, bool remoteDisconnection)
        {
            // The reader is detached so the socket's input stream is not tied to it after the loop
            // ends.
            reader.DetachStream();

            if (!remoteDisconnection)
            {
                return;
            }

            LogManager.Instance.Write("Notification Connection - DISCONNECTED");
            Dispose();
            Reconnect();

        }
        #endregion ReceivePacket
        
        #region Reconnection

        #region Reconnect
        //IMPORTANT : Use only for continuous call
        public event EventHandler<ReconnectStatusChangedEventArgs> ReconnectStatusChanged;
        
        /// <summary>
        /// Begins or continues a reconnection round. It first checks the attempt and time limits,
        /// then needRetry, then whether a periodic timer already exists. Only the first call of a
        /// round raises Started and starts the stopwatch, and each scheduled round increments
        /// retryCount once. Example: in the first Bluetooth call retryCount is 0, 1 &gt; 6 is
        /// false, Started is raised, the count becomes 1, and a 5-second periodic timer begins.
        /// </summary>
        private void Reconnect()
        {
            LogManager.Instance.Write("(+)");

            bool ret = IsPossibleToTryReconnection();
            if (ret == false)
            {
                // Failed to reconnect.
                return;
            }

            if (needRetry == false)
            {
                //indicate fail. there is no event handler for this state
                StopReconnectTimer();

                LogManager.Instance.Write("needRetry is false, stop timer.");
                return;
            }

            // While a round's timer is alive, later failures return here without counting, so the
            // ticks already scheduled keep retrying.
            if (reconnectionTimer != null)
            {
                LogManager.Instance.Write("Reconnection timer is already working now.");
                return;
            }

            if (retryCount == 0)
            {
                this.ReconnectStatusChanged?.Invoke(this, new ReconnectStatusChangedEventArgs(ReconnectStatus.Started));
                this.StartReconnectionStopWatch();
            }

            IncreaseRetryCountByReconnect();

            this.StopReconnectTimer();
            this.StartReconnectTimer();
        }

        /// <summary>
        /// When either limit is exceeded, the round is ended here, which resets the counters,
        /// cancels the timers and raises Failed.
        /// </summary>
        private bool IsPossibleToTryReconnection()
        {
            if (ReconnectionAttemptsExceeded() || ReconnectionElapsedTimeExceeded())
            {
                StopReconnection();
                return false;
            }

            return true;
        }

        #region IsPossibleToTryReconnection

        private bool ReconnectionAttemptsExceeded()
        {
            // Checks whether one more attempt would pass the limit. With a limit of 12, retryCount
            // 11 still allows a twelfth attempt, and 12 stops the round.
            bool needToStop = ((retryCount + 1) > GetMaximumReconnectionRetryCount());

            if (needToStop)
            {
                LogManager.Instance.Write(
                    "The reconnection has been terminated because the number of reconnection attempts has been exceeded.");
            }

            return needToStop;
        }

        private int GetMaximumReconnectionRetryCount()
        {
            if (ConnectionType == ValnoRiaConnectionType.Bluetooth)
            {
                return BluetoothMaximumRetryCount;
            }
            else
            {
                return OtherMaximumRetryCount;
            }
        }

        private bool ReconnectionElapsedTimeExceeded()
        {
            bool needToStop = (GetReconnectionElapsedMilliseconds() > MaximumReconnectionTimeMilliSeconds);

            if (needToStop)
            {
                LogManager.Instance.Write(
                    "The reconnection has been terminated because reconnection elpased time has been exceeded.");
            }

            return needToStop;
        }

        /// <summary>
        /// Returns 0 when no round is timing, so the time limit never stops a round before its
        /// stopwatch has started.
        /// </summary>
        private long GetReconnectionElapsedMilliseconds()
        {
            if (reconnectionStopwatch == null)
            {
                return 0L;
            }

            if (reconnectionStopwatch.IsRunning == false)
            {
                return 0L;
            }

            return reconnectionStopwatch.ElapsedMilliseconds;
        }
        #endregion IsPossibleToTryReconnection

        #region StopReconnection

        /// <summary>
        /// Raises Failed after the timers are cancelled, so handlers see no further attempts from
        /// this round.
        /// </summary>
        private void StopReconnection()
        {
            ResetReconnectionData();
            StopReconnectTimer();

            this.ReconnectStatusChanged?.Invoke(this, new ReconnectStatusChangedEventArgs(ReconnectStatus.Failed));
        }

        private void ResetReconnectionData()
        {
            retryCount = 0;
            StopReconnectionStopWatch();
        }
        #endregion StopReconnection

        #region ReconnectionStopWatch

        private void StartReconnectionStopWatch()
        {
            LogManager.Instance.Write("(+)");

            if (reconnectionStopwatch == null)
            {
                reconnectionStopwatch = new Stopwatch();
            }

            if (reconnectionStopwatch.IsRunning)
            {
                // If the stopwatch is still running, it is restarted rather than continued, so the
                // 65-second limit counts from this new round.
                reconnectionStopwatch.Restart();
                return;
            }

            reconnectionStopwatch.Start();
        }

        private void StopReconnectionStopWatch(bool needReset = true)
        {
            if (reconnectionStopwatch == null)
            {
                return;
            }

            LogManager.Instance.Write("(+)");

            reconnectionStopwatch.Stop();

            if (needReset)
            {
                reconnectionStopwatch.Reset();
            }
        }
        #endregion ReconnectionStopWatch

        private void IncreaseRetryCountByReconnect()
        {
            // The pre-increment makes the logged value the new attempt number.
            LogManager.Instance.Write("Reconnect() called - Number of reconnection attempts : " + ++retryCount);
        }

        #endregion Reconnect
        #region Reconnection members

        #region ReconnectionTimer

        /// <summary>
        /// Bluetooth starts the periodic timer immediately. Other types wait one second, skip the
        /// search if a connection has already been made, and otherwise start one search and then
        /// the periodic timer that repeats it.
        /// </summary>
        private void StartReconnectTimer()
        {
            if (ConnectionType != ValnoRiaConnectionType.Bluetooth)
            {
                delayedReconnectTimer = ThreadPoolTimer.CreateTimer(
                    (source) =>
                    {
                        //If it is already connected by search device, don't operate timer.
                        if (this.IsConnected)
                        {
                            LogManager.Instance.Write("Already connected by previous reconnection attempt.");
                            return;
                        }

                        this.StartSearchingDevice();
                        this.CreateReconnectTimer();
                    },
                    TimeSpan.FromSeconds(AdvertisingIntervalSeconds));
            }
            else
            {
                this.CreateReconnectTimer();
            }
        }

        private void CreateReconnectTimer()
        {
            LogManager.Instance.Write("(+)");

            // Each tick fires every five seconds for both connection types.
            reconnectionTimer = ThreadPoolTimer.CreatePeriodicTimer(reconnectionTimer_Tick,
                TimeSpan.FromSeconds(GetReconnectionTimerInterval()));
        }

        /// <summary>
        /// Cancels both timers and clears the fields, which also lets a later Reconnect create a
        /// new round timer.
        /// </summary>
        private void StopReconnectTimer()
        {
            if (this.reconnectionTimer != null)
            {
                this.reconnectionTimer.Cancel();
                this.reconnectionTimer = null;
            }

            if (this.delayedReconnectTimer != null)
            {
                this.delayedReconnectTimer.Cancel();
                this.delayedReconnectTimer = null;
            }
        }

        private int GetReconnectionTimerInterval()
        {
            return ConnectionType == ValnoRiaConnectionType.Bluetooth ? BluetoothReconnectionIntervalSeconds : OtherReconnectionIntervalSeconds;
        }

        /// <summary>
        /// Each tick stops the round if needRetry is false or a writer exists, since either means
        /// no retry is wanted. Otherwise Bluetooth calls Start directly, while other types check
        /// the limits, count an attempt and start a UDP search whose result calls Start.
        /// </summary>
        private async void reconnectionTimer_Tick(ThreadPoolTimer timer)
        {
            //Stop searching a peer or not
            if (needRetry == false)
            {
                StopReconnectTimer();
                LogManager.Instance.Write("needRetry is false");
                return;
            }
            //Stop if the writer is not empty.
            if (this.writer != null)
            {
                StopReconnectTimer();
                LogManager.Instance.Write("Writer is not null.");
                return;
            }

            LogManager.Instance.Write("(+)");
            
            //Bluetooth runs Udp connection whole the service time
            //Wifi and Usb doesn't run it whole the service time.
            //Search peers only while reconnecting in Wifi or Usb
            if (this.ConnectionType == ValnoRiaConnectionType.Bluetooth)
            {
                await Start(this.macOrHostName, this.ConnectionType);
            }
            else
            {
                // Non-Bluetooth ticks enforce the limits here because a failed search raises no
                // exception that would reach Reconnect. Twelve searches at 5-second intervals fit
                // just inside the 65-second limit.
                if (IsPossibleToTryReconnection() == false)
                {
                    return;
                }
                
                IncreaseRetryCountBySearchingDevice();
                StartSearchingDevice();
            }
        }
        private void IncreaseRetryCountBySearchingDevice()
        {
            LogManager.Instance.Write("Try to Search a device for Reconnection - Number of reconnection attempts : " + ++retryCount);
        }
        #endregion ReconnectionTimer

        #region ReconnectionUdp

        #region Private

        /// <summary>
        /// Subscribes to DeviceFound before starting the watcher, so a reply that arrives right
        /// away is not missed.
        /// </summary>
        private void StartSearchingDevice()
        {
            if (string.IsNullOrEmpty(DeviceId))
            {
                DeviceId = AuthenticationLocalSettings.AuthenticatedDevice?.DeviceId;
            }

            RegisterUdpDeviceFoundEvent();

            // Wi-Fi passes an empty address and a count of 1, and USB passes the loopback address
            // with UsbAdvertisingMaxCount.
            if (this.ConnectionType == ValnoRiaConnectionType.WiFi)
            {
                //Use broadcast ip for Wifi search
                UdpConnection.Instance.StartSpecificDeviceWatcher(DeviceId, string.Empty, ApplicationMode.Service, 1);
            }
            else
            {
                //Use dummy ip for Usb, this will be replaced as actual ip.
                UdpConnection.Instance.StartSpecificDeviceWatcher(DeviceId, "127.0.0.1", ApplicationMode.Service, UsbAdvertisingMaxCount);
            }
        }

        #region UDP Device Found

        /// <summary>
        /// Unsubscribes and stops the watcher first, so further replies from the search cannot
        /// start another connection. The reported port is stored in settings, where
        /// GetSocketConnectionModelViaWiFiOrUsb reads it on the next Start.
        /// </summary>
        private async void Instance_DeviceFound(object sender, ConnectionInformation e)
        {
            this.DeregisterUdpDeviceFoundEvent();
            UdpConnection.Instance.StopSpecificDeviceWatcher();

            if (e != null)
            {
                //Save received port number.
                ValnoRiaSettings.NotificationPortNumber = e.NotificationPortNumber;

                await Task.Delay(100);
                
                await Start(this.macOrHostName, this.ConnectionType);
            }
        }

        private void RegisterUdpDeviceFoundEvent()
        {
            // Removing before adding keeps exactly one subscription, even when this is called
            // again before the previous one was removed.
            UdpConnection.Instance.DeviceFound -= Instance_DeviceFound; //Remove previous event for the case, DeregisterUdpDeviceFoundEvent() isn't executed fully.
            UdpConnection.Instance.DeviceFound += Instance_DeviceFound;
        }

        private void DeregisterUdpDeviceFoundEvent()
        {
            UdpConnection.Instance.DeviceFound -= Instance_DeviceFound;
        }

        #endregion UDP Device Found

        #endregion Private

        #endregion ReconnectionUdp

        #endregion Reconnection members

        #endregion Reconnection

        #region Start - setup variables and create a connection

        public event EventHandler Connected;

        /// <summary>
        /// Runs a full connect attempt. It resolves a target model, reuses or creates the socket
        /// under the lock, connects and then starts receiving. A null model ends the attempt
        /// silently, an empty model means no matching device and calls Dispose, and any exception
        /// goes to ReconnectAfterConnectionFailed. needDisconnect is checked after each await
        /// because Stop may run while this method is suspended.
        /// </summary>
        public async Task Start(string macOrHost, ValnoRiaConnectionType connectionType)
        {
            LogManager.Instance.WriteAddress(macOrHost);
            SetInitialValuesForStart(macOrHost, connectionType);

            try
            {
                if (needDisconnect)
                {
                    return;
                }

                // Marks that retries are wanted from this point, so failures of this attempt may
                // schedule reconnection.
                needRetry = true;

                StreamSocketConnectionModel result =
                    await GetSocketConnectionModel(macOrHost, connectionType);
                if(result == null)
                {
                    return;
                }
                if (result.IsEmpty())
                {
                    LogManager.Instance.Write("Can't found matching device");
                    Dispose();
                    return;
                }

                if (needDisconnect)
                {
                    return;
                }
                // The target has been resolved, so the pending retry timers are cancelled before
                // connecting.
                StopReconnectTimer();

                lock (this)
                {
                    if (this.socket == null)
                    {
                        this.socket = new StreamSocket();
                    }
                }

                LogManager.Instance.WriteNotificationConnectionStart(DeviceName, result.RemoteHostName.DisplayName);
                await result.ConnectAsync(this.socket);
                // Reads the socket's local address, so it must run after ConnectAsync has
                // finished.
                this.SetHostName();

                if (needDisconnect)
                {
                    //IMPORTANT
                    //It means the server using SAP adapter haven't registered delegate
                    //Because of that, socket is connected but the connection can't be used.
                    this.Dispose();
                    return;
                }

                StartReceive();
            }
            catch (Exception ex)
            {
                ReconnectAfterConnectionFailed(ex);
            }
        }

        /// <summary>
        /// Also clears needDisconnect, so calling Start after Stop makes a new connection possible.
        /// </summary>
        private void SetInitialValuesForStart(string macOrHost, ValnoRiaConnectionType connectionType)
        {
            this.IsConnecting = true;
            this.ConnectionType = connectionType;
            this.macOrHostName = macOrHost;
            needDisconnect = false;
        }

        private async Task<StreamSocketConnectionModel> GetSocketConnectionModel(
            string macOrHost, ValnoRiaConnectionType connectionType)
        {
            StreamSocketConnectionModel result = null;

            if (connectionType != ValnoRiaConnectionType.Bluetooth)
            {
                result = GetSocketConnectionModelViaWiFiOrUsb(macOrHost);
            }
            else
            {
                result = await GetSocketConnectionModelViaBluetooth(macOrHost);
            }

            return result;
        }

        #region WiFiOrUSB

        /// <summary>
        /// Builds the target from the given host name and the stored notification port, and turns
        /// keep-alive on for this connection.
        /// </summary>
        private StreamSocketConnectionModel GetSocketConnectionModelViaWiFiOrUsb(string macOrHost)
        {
            this.IsKeepAlive = true;
            DeviceName = ValnoRiaSettings.PhoneDeviceName;
            return StreamSocketConnectionModel.Create(new HostName(macOrHost),
                                                      ValnoRiaSettings.NotificationPortNumber.ToString());
        }

        #endregion WiFiOrUSB

        #region Bluetooth

        /// <summary>
        /// Finds the device whose address, extracted from its device id, equals macOrHost parsed as
        /// hexadecimal. For example, "A1B2" gives 41394. Returns null after Dispose when the device
        /// cannot be opened or is not paired, and returns an empty model when no device matches.
        /// </summary>
        private async Task<StreamSocketConnectionModel> GetSocketConnectionModelViaBluetooth(string macOrHost)
        {
            var deviceCollection = await DeviceInformation.FindAllAsync(BluetoothDevice.GetDeviceSelector());

            this.IsKeepAlive = false;

            // ulong.Parse throws on text that is not hexadecimal, and Start turns that into a
            // reconnection attempt.
            var bluetoothDeviceAddress = ulong.Parse(macOrHost, System.Globalization.NumberStyles.HexNumber);
            LogManager.Instance.WriteTargetAddress(bluetoothDeviceAddress.ToString());
            LogManager.Instance.Write("deviceCollection count : " + deviceCollection.Count);

            foreach (DeviceInformation deviceInfo in deviceCollection)
            {
                if (GetBluetoothDeviceAddress(deviceInfo.Id) != bluetoothDeviceAddress)
                {
                    continue;
                }

                BluetoothDevice bluetoothDevice = null;

                try
                {
                    bluetoothDevice = await BluetoothDevice.FromIdAsync(deviceInfo.Id);
                }
                catch (Exception ex)
                {
                    LogManager.Instance.Write("Exception : " + ex.Message);
                    // For this HRESULT the device is skipped and the search continues. Any other
                    // exception leaves bluetoothDevice null, so the null check below ends the
                    // attempt.
                    if (ex.HResult == unchecked((int)0x80070057))
                    {
                        continue;
                    }
                }

                if (this.needDisconnect)
                {
                    return null;
                }

                if (bluetoothDevice == null)
                {
                    LogManager.Instance.Write("bluetoothDevice is null");
                    Dispose();
                    return null;
                }

                if (bluetoothDevice.DeviceInformation.Pairing.IsPaired == false)
                {
                    //if device isn't Paired, returns always null.
                    this.Dispose();
                    return null;
                }

                LogManager.Instance.WriteAddress(bluetoothDevice.BluetoothAddress.ToString("X"));

                DeviceName = bluetoothDevice.Name;

                // Connects to the device's host name with the constructor's service UUID, wrapped
                // in braces, as the service name.
                return StreamSocketConnectionModel.Create(bluetoothDevice.HostName, "{" + this.serviceUuidstring + "}");
            }

            return StreamSocketConnectionModel.Create();
        }

        private ulong GetBluetoothDeviceAddress(string id)
        {
            return BluetoothInformation.ExtractBluetoothAddressFromId(id);
        }

        #endregion Bluetooth

        #region SetHostName

        private void SetHostName()
        {
            LocalHostName = socket.Information.LocalAddress.DisplayName;
        }

        #endregion SetHostName

        #region StartReceive

        /// <summary>
        /// The writer is created and the state is set to connected before Connected is raised, so
        /// handlers can send at once. The retry data is reset so a later drop starts a new round
        /// with a full budget, and ReceivePacket then cancels any leftover timers.
        /// </summary>
        private void StartReceive()
        {
            this.writer = new DataWriter(this.socket.OutputStream);

            this.IsConnecting = false;
            this.IsConnected = true;

            ResetReconnectionData();

            RaiseConnectedEvent();

            ReceivePacket();

            this.StartKeepAliveTimer();
        }

        private void RaiseConnectedEvent()
        {
            Connected?.Invoke(this,null);
        }

        #endregion StartReceive

        #endregion Start - setup variables and create a connection

        #region ReconnectAfterConnectionFailed

        /// <summary>
        /// Clears the connecting flag and logs the two HRESULTs it recognizes, then tears down the
        /// connection and asks Reconnect to continue or end the round.
        /// </summary>
        private void ReconnectAfterConnectionFailed(Exception ex)
        {
            this.IsConnecting = false;

            if ((uint)ex.HResult == 0x80070103u)
            {
                LogManager.Instance.Write("*** No more data is available. (Exception from HRESULT: 0x80070103)");
            }
            else if ((uint)ex.HResult == 0x80070490u)
            {
                LogManager.Instance.Write("*** Please verify that you are running the BluetoothRfcommChat server.");
                LogManager.Instance.Write("*** Element not found. (Exception from HRESULT: 0x80070490)");
            }

            LogManager.Instance.Write("Ex = " + ex.Message);

            // Either the service provider is not running, or the target is not a Bluetooth device.
            Dispose();
            Reconnect();
        }

        #endregion ReconnectAfterConnectionFailed
    }
}
