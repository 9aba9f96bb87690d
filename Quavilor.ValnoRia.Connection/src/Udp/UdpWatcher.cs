/*
 * Discovers devices over UDP by listening on a receiving port while a UdpAdvertiser advertises on
 * another port. StartWatcher binds the listening socket and starts the advertiser. Datagrams from
 * either source pass through datagramSocket_MessageReceived, OnMessageReceived and
 * TryAddConnectionInformation, which parses them with GetConnectionInformation and raises Added
 * stamped with the sender's address. When the advertiser reports completion, the watcher stops
 * itself and raises EnumerationCompleted. Instances come only from CreateWatcher, because the
 * constructor is private.
 */
using System;
using Windows.Foundation;
using Windows.Networking;
using Windows.Networking.Sockets;
using Quavilor.Foundation.Diagnostics;

namespace Quavilor.ValnoRia.Connection.Udp
{
    public partial class UdpWatcher : IConnectionWatcher
    {
        #region "++ Private Variable ++"
        /// <summary>
        /// These defaults are handed on to UdpAdvertiser when CreateWatcher's caller leaves out the
        /// interval and the count.
        /// </summary>
        private const int DefaultAdvertisingIntervalSeconds = 2;
        private const int DefaultAdvertisingMaxCount = 15;
        /// <summary>
        /// Created by StartWatcher. Once it is non-null a later start does not bind again, even if
        /// the earlier bind threw.
        /// </summary>
        private DatagramSocket _datagramSocket = null;
        #endregion

        #region "++ Public Properties ++"
        public int AdvertisingPortNumber { get; private set; }
        public int ReceivingPortNumber { get; private set; }
        public UdpAdvertiser UdpAdvertiser { get; private set; }
        #endregion

        #region "++ 이벤트 처리 ++"
        public event TypedEventHandler<IConnectionWatcher, ConnectionInformation> Added;
        public event TypedEventHandler<IConnectionWatcher, ConnectionInformationUpdate> Updated;
        public event TypedEventHandler<IConnectionWatcher, ConnectionInformationUpdate> Removed;
        public event TypedEventHandler<IConnectionWatcher, object> Stopped;
        public event TypedEventHandler<IConnectionWatcher, object> EnumerationCompleted;
        #endregion

        #region "++ 생성자 ++"
        private UdpWatcher(int receivingPortNumber, int advertisingPortNumber, string targetIp, string remoteDeviceId, int advertisingIntervalSeconds, int advertisingMaxCount)
        {
            this.ReceivingPortNumber = receivingPortNumber;
            this.AdvertisingPortNumber = advertisingPortNumber;

            // The advertiser gets the advertising port, the target and the remote device id. The
            // receiving port is kept for the socket that StartWatcher binds.
            this.UdpAdvertiser = UdpAdvertiser.CreateAdvertiser(advertisingPortNumber, targetIp, remoteDeviceId, advertisingIntervalSeconds, advertisingMaxCount);
        }
        #endregion

        #region "++ 지정된 장치ID 및 조정된 검색 횟수로 Udp 감지 Watcher 생성 ++"
        public static IConnectionWatcher CreateWatcher(int receivingPortNumber, int advertisingPortNumber, string targetIp, string remoteDeviceId = "", int advertisingIntervalSeconds = DefaultAdvertisingIntervalSeconds, int advertisingMaxCount = DefaultAdvertisingMaxCount)
        {
            return new UdpWatcher(receivingPortNumber, advertisingPortNumber, targetIp, remoteDeviceId, advertisingIntervalSeconds, advertisingMaxCount);
           
        }
        #endregion

        #region "++ ConnectionWatcher Public 함수 ++"
        /// <summary>
        /// Udp 감지 시작
        /// </summary>
        public async void StartWatcher()
        {
            // The method is async void, so the caller resumes at the first await. An exception
            // from the bind is caught and logged here instead of reaching the caller.
            LogManager.Instance.Write("(+)");
            try
            {
                if (this._datagramSocket == null && ReceivingPortNumber > 0)
                {                 
                    LogManager.Instance.Write("Create DatagramSocket");

                    this._datagramSocket = new DatagramSocket();
                    // DatagramSocket needs its MessageReceived handler before binding. The bind
                    // takes the port as a service-name string, e.g. "45920".
                    this._datagramSocket.MessageReceived += datagramSocket_MessageReceived;
                    await this._datagramSocket.BindServiceNameAsync(ReceivingPortNumber.ToString());
                }

                if(this.UdpAdvertiser != null)
                {
                    LogManager.Instance.Write("Start UdpAdvertiser");

                    // Datagrams that arrive through the advertiser take the same parse-and-raise
                    // path as those on the receiving port.
                    this.UdpAdvertiser.MessageReceived += datagramSocket_MessageReceived;
                    this.UdpAdvertiser.EnumerationCompleted += udpAdvertiser_EnumerationCompleted;
                    this.UdpAdvertiser.StartAdvertising();
                }
            }
            catch(Exception ex)
            {
                LogManager.Instance.Write("Exception : " + ex);
            }
        }

        /// <summary>
        /// Udp로 수신한 데이터를 바탕으로 서비스 Parameters을 가져옵니다
        /// </summary>
        public ConnectionInformation GetConnectionInformation(byte[] data)
        {
            LogManager.Instance.Write("(+)");

            try
            {
                // Returns null for null data, for a message that UdpAdvertisingMessage.Create
                // rejects, or on any exception, so callers only need a null check.
                if (data == null)
                    return null;

                // Advertise protocol에 따른 Advertising message 생성.
                var udpAdvertisingMessage = UdpAdvertisingMessage.Create(data);

                // 메세지 생성 실패 시 null 리턴.
                if (udpAdvertisingMessage == null)
                    return null;

                // Advertising message로부터 장치 정보 생성.
                var connectionInformation = new ConnectionInformation(udpAdvertisingMessage.DeviceId, udpAdvertisingMessage.DeviceName, udpAdvertisingMessage.DeviceIp, ConnectionKind.Udp, udpAdvertisingMessage.PortNumber, udpAdvertisingMessage.NotificationPortNumber, null);
                // RemoteAddress stays null here; TryAddConnectionInformation fills it from the
                // datagram's sender.
                return connectionInformation;
            }
            catch(Exception ex)
            {
                LogManager.Instance.Write("Exception : " + ex);
            }

            return null;
        }
        #endregion

        #region "++ Internal Function ++"
        /// <summary>
        /// 장치 감지 event
        /// </summary>
        internal void datagramSocket_MessageReceived(DatagramSocket sender, DatagramSocketMessageReceivedEventArgs args)
        {
            LogManager.Instance.Write("(+)");

            // A null args ends processing without raising any event.
            if (args == null)
                return;
        
            this.OnMessageReceived(args);
        }

        /// <summary>
        /// Udp로 수신된 event
        /// </summary>
        internal void OnMessageReceived(Windows.Networking.Sockets.DatagramSocketMessageReceivedEventArgs args)
        {
            try
            {
                using (var dataReader = args.GetDataReader())
                {
                    // The array is sized to the whole unconsumed buffer, so the entire datagram is
                    // read in one call.
                    var message = new byte[dataReader.UnconsumedBufferLength];
                    dataReader.ReadBytes(message);
                    this.TryAddConnectionInformation(args.RemoteAddress.DisplayName, message);
                }
            }
            catch(Exception ex)
            {
                LogManager.Instance.Write("Exception : " + ex);
            }
        }

        /// <summary>
        /// 검색된 장치 정보 TryAdd
        /// </summary>
        internal void TryAddConnectionInformation(string remoteAddress, byte[] data)
        {
            var connectionInformation = this.GetConnectionInformation(data);
            if (connectionInformation != null)
            {
                // The DisplayName of the datagram's remote host replaces the null left by
                // GetConnectionInformation, while the DeviceIp parsed from the message is kept in
                // its own field.
                connectionInformation.RemoteAddress = remoteAddress;

                this.Added?.Invoke(this, connectionInformation);
            }
            else
            {
                LogManager.Instance.Write("connectionInformation is null.");
            }
        }

        /// <summary>
        /// UdpAdvertiser 완료 event
        /// </summary>
        internal void udpAdvertiser_EnumerationCompleted(object sender, EventArgs e)
        {
            LogManager.Instance.Write("(+)");

            // Stopping before raising means subscribers see EnumerationCompleted only after
            // discovery has ended. A new object is passed as the event argument.
            this.StopWatcher();
            this.EnumerationCompleted?.Invoke(this, new object());
        }
        #endregion
    }
}
