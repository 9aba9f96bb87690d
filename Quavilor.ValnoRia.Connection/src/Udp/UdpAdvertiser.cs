/*
 * Sends encrypted discovery datagrams over UDP and repeats them on a timer until a tick limit is
 * reached. Each round goes either to one configured address or to the broadcast address of every
 * local network interface. StartAdvertising creates the shared DatagramSocket and connects it when
 * needed, sends the first round through BroadcastMessage, and starts a periodic ThreadPoolTimer
 * whose callback runs BroadcastMessage again. Broadcast addresses come from each host name's
 * prefix length, which is turned into a subnet mask whose inverted bits are ORed into the address.
 * Datagrams arriving on the socket are passed on unchanged through MessageReceived, and
 * EnumerationCompleted is raised once the tick count runs out.
 */
using System;
using Windows.Networking;
using Windows.Networking.Connectivity;
using Windows.Networking.Sockets;
using Windows.System.Threading;
using Quavilor.Foundation.Diagnostics;
using System.Net;

namespace Quavilor.ValnoRia.Connection.Udp
{
    public partial class UdpAdvertiser
    {
        /// <summary>
        /// Re-raised with the original socket and arguments for every datagram the shared socket
        /// receives.
        /// </summary>
        public event Windows.Foundation.TypedEventHandler<DatagramSocket, DatagramSocketMessageReceivedEventArgs> MessageReceived;

        /// <summary>
        /// Raised from the timer callback, right after StopAdvertising is called, on the tick where
        /// the count reaches AdvertisingMaxCount.
        /// </summary>
        public event EventHandler<EventArgs> EnumerationCompleted;

        /// <summary>
        /// When null or empty, each round goes to the broadcast address of every local host name.
        /// Otherwise the socket is connected to this address and only this address is sent to.
        /// </summary>
        public string TargetIp { get; private set; }

        public int PortNumber { get; private set; }

        /// <summary>
        /// The public constructor overwrites this initial value and the one below.
        /// </summary>
        public int AdvertisingIntervalSeconds { get; private set; } = 2;

        public int AdvertisingMaxCount { get; private set; } = 15;

        public string RemoteDeviceId { get; private set; } = string.Empty;

        /// <summary>
        /// Read once per instance and sent as the message's DeviceId in every round.
        /// </summary>
        private string LocalDeviceId { get; set; } = Quavilor.Security.ExchangeActiveSyncProvisioning.LocalDeviceInformation.GetLocalSystemId();

        private string LocalDeviceName { get; set; } = Quavilor.Security.ExchangeActiveSyncProvisioning.LocalDeviceInformation.GetLocalDeviceName();

        /// <summary>
        /// Created by the first StartAdvertising call and reused by later calls; SendMessage sends
        /// nothing while it is null.
        /// </summary>
        private DatagramSocket datagramSocket;
        /// <summary>
        /// StopAdvertisingTimer cancels and clears this, so a restart never leaves two periodic
        /// timers running.
        /// </summary>
        private ThreadPoolTimer advertisingTimer;

        public static UdpAdvertiser CreateAdvertiser(int portNumber, string targetIp, string remoteDeviceId, int advertisingIntervalSeconds, int advertisingMaxCount)
        {
            return new UdpAdvertiser(portNumber, targetIp, remoteDeviceId, advertisingIntervalSeconds, advertisingMaxCount);
        }

        public UdpAdvertiser(int portNumber, string targetIp, string remoteDeviceId, int advertisingIntervalSeconds, int advertisingMaxCount)
        {
            PortNumber = portNumber;
            TargetIp = targetIp;
            RemoteDeviceId = remoteDeviceId;
            AdvertisingIntervalSeconds = advertisingIntervalSeconds;
            AdvertisingMaxCount = advertisingMaxCount;
        }

        /// <summary>
        /// Because this is async void, callers cannot await the connect, and failures in socket
        /// creation or ConnectAsync are logged here rather than thrown. On the first call it
        /// creates the socket, connects when TargetIp is set, hooks the receive event and sends one
        /// round at once. On later calls the socket already exists, so only the timer restarts and
        /// nothing is sent immediately.
        /// </summary>
        public async void StartAdvertising()
        {
            LogManager.Instance.WriteTargetIp(TargetIp);

            try
            {
                if (datagramSocket == null)
                {
                    datagramSocket = new DatagramSocket();

                    if (string.IsNullOrEmpty(TargetIp) == false)
                    {
                        await datagramSocket.ConnectAsync(new HostName(TargetIp), PortNumber.ToString());
                    }

                    // Subscribed only when the socket is created, so repeated StartAdvertising
                    // calls add no duplicate handlers.
                    datagramSocket.MessageReceived += datagramSocket_MessageReceived;

                    BroadcastMessage();
                }

                // Runs on every call and resets the tick count to 1.
                StartAdvertisingTimer();
            }
            catch (Exception exception)
            {
                LogManager.Instance.WriteException(exception);
            }
        }

        /// <summary>
        /// One advertising round. SendMessage is async void and catches its own errors, so this
        /// catch only sees failures from enumerating host names or starting the sends. It stops the
        /// timer, ending all later rounds.
        /// </summary>
        private void BroadcastMessage()
        {
            LogManager.Instance.Write("(+)");
            try
            {
                if (string.IsNullOrEmpty(TargetIp))
                {
                    // Each host name gets its own send. A host name whose broadcast address cannot
                    // be computed yields an empty string, which SendMessage ignores.
                    var hostNames = Windows.Networking.Connectivity.NetworkInformation.GetHostNames();
                    foreach (var hostname in hostNames)
                    {
                        var ipAddress = GetBroadcastAddress(hostname);
                        SendMessage(ipAddress);
                    }
                }
                else
                {
                    SendMessage(TargetIp);
                }
            }
            catch (Exception exception)
            {
                LogManager.Instance.Write("Exception : " + exception);
                StopAdvertisingTimer();
            }
        }
        /// <summary>
        /// Not awaited by its callers. Each call opens its own output stream to the host and port,
        /// writes one encrypted message and flushes it with StoreAsync; the using blocks then
        /// dispose the writer and the stream. A failure is logged and does not affect other sends.
        /// </summary>
        private async void SendMessage(string ipAddress)
        {
            try
            {
                if (string.IsNullOrEmpty(ipAddress) == false)
                {
                    LogManager.Instance.WriteTargetIp(ipAddress);

                    var advertiseMessage = new UdpAdvertisingMessage(LocalDeviceId, RemoteDeviceId, LocalDeviceName);

                    var targetHost = new HostName(ipAddress);

                    if (datagramSocket != null)
                    {
                        using (var outputStream = await datagramSocket.GetOutputStreamAsync(targetHost, PortNumber.ToString()))
                        using (var writer = new Windows.Storage.Streams.DataWriter(outputStream))
                        {
                            var data = advertiseMessage.ToEncryptedBytes();
                            writer.WriteBytes(data);
                            await writer.StoreAsync();
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                LogManager.Instance.WriteException(exception);
            }
        }

        private void StartAdvertisingTimer()
        {
            LogManager.Instance.Write("(+)");

            // Cancelling first keeps a single timer alive when advertising is restarted.
            StopAdvertisingTimer();

            // Captured by the callback. With AdvertisingMaxCount 15, ticks 1 to 14 each broadcast
            // and tick 15 stops, so 14 rounds follow the initial one and completion comes 15
            // intervals after the start. With a limit of 1 or less, the first tick stops at once.
            int count = 1;

            advertisingTimer = ThreadPoolTimer.CreatePeriodicTimer((c) =>
            {
                if (count >= AdvertisingMaxCount)
                {
                    LogManager.Instance.Write($"Over AdvertisingMaxCount");

                    StopAdvertising();

                    EnumerationCompleted?.Invoke(this, new EventArgs());
                }
                else
                {
                    BroadcastMessage();

                    count++;
                }
            }, TimeSpan.FromSeconds(AdvertisingIntervalSeconds));
        }

        /// <summary>
        /// Safe to call repeatedly; it does nothing when no timer is held.
        /// </summary>
        private void StopAdvertisingTimer()
        {
            LogManager.Instance.Write("(+)");

            if (advertisingTimer != null)
            {
                advertisingTimer.Cancel();
                advertisingTimer = null;
            }
        }
        /// <summary>
        /// Returns an empty string when the host name has no IP information or is neither IPv4 nor
        /// IPv6. It also returns one when reading the prefix length's Value throws for a missing
        /// length, or when the parse fails and the null address makes the overload below throw.
        /// Those exceptions are caught and logged.
        /// </summary>
        internal string GetBroadcastAddress(HostName hostName)
        {
            LogManager.Instance.WriteHostName(string.Format("{0}", hostName));

            string broadcastAddress = string.Empty;

            try
            {
                if (hostName != null && hostName.IPInformation != null)
                {
                    var prefixLength = hostName.IPInformation.PrefixLength.Value;

                    IPAddress subnetMask = null;
                    switch (hostName.Type)
                    {
                        case HostNameType.Ipv4:
                            subnetMask = GetIpv4SubnetMask(prefixLength);
                            break;
                        case HostNameType.Ipv6:
                            subnetMask = GetIpv6SubnetMask(prefixLength);
                            break;
                    }

                    if (subnetMask != null)
                    {
                        IPAddress.TryParse(hostName.DisplayName, out IPAddress address);
                        broadcastAddress = GetBroadcastAddress(address, subnetMask).ToString();
                    }
                }
            }
            catch(Exception exception)
            {
                LogManager.Instance.WriteException(exception);
            }

            return broadcastAddress;
        }
        internal IPAddress GetBroadcastAddress(IPAddress address, IPAddress subnetMask)
        {
            var ipAdressBytes = address.GetAddressBytes();
            var subnetMaskBytes = subnetMask.GetAddressBytes();

            if (ipAdressBytes.Length != subnetMaskBytes.Length)
            {
                throw new ArgumentException("Lengths of IP address and subnet mask do not match.");
            }
            
            var broadcastAddress = new byte[ipAdressBytes.Length];
            for (int i = 0; i < broadcastAddress.Length; i++)
            {
                broadcastAddress[i] = (byte)(ipAdressBytes[i] | (subnetMaskBytes[i] ^ 255));
            }

            return new IPAddress(broadcastAddress);
        }

        private IPAddress GetIpv4SubnetMask(int prefixLength)
        {
            return GetSubnetMask(prefixLength, 32);
        }
        private IPAddress GetIpv6SubnetMask(int prefixLength)
        {
            return GetSubnetMask(prefixLength, 128);
        }

        /// <summary>
        /// Builds a mask of maxPrefixLength/8 bytes with the first prefixLength bits set. It throws
        /// when the prefix is below 2 or the width is above 128; the callers in this class pass
        /// only 32 or 128.
        /// </summary>
        internal IPAddress GetSubnetMask(int prefixLength, int maxPrefixLength)
        {
            if (prefixLength < 2 || maxPrefixLength > 128)
            {
                throw new ArgumentException("Number of hosts is to large for IPv4");
            }

            var byteCount = maxPrefixLength / 8;
            var subnetMaskBytes = new byte[byteCount];

            for (int i = 0; i < byteCount; i++)
            {
                // Whole bytes inside the prefix become 255, bytes wholly past it become 0, and the
                // byte the prefix ends in gets bitCount leading ones. For example, prefix 20 over
                // 32 bits gives 255, 255, then bitCount 4 for "11110000" = 240, then 0, i.e.
                // 255.255.240.0. When the prefix is a multiple of 8, the boundary byte falls to
                // the else branch with bitCount 0 and becomes 0.
                if (i * 8 + 8 <= prefixLength)
                {
                    subnetMaskBytes[i] = 255;
                }
                else if (i * 8 > prefixLength)
                {
                    subnetMaskBytes[i] = 0;
                }
                else
                {
                    var bitCount = prefixLength - (i * 8);
                    var bits = string.Empty.PadLeft(bitCount, '1').PadRight(8, '0');
                    subnetMaskBytes[i] = Convert.ToByte(bits, 2);
                }
            }

            return new IPAddress(subnetMaskBytes);
        }



        private void datagramSocket_MessageReceived(DatagramSocket sender, DatagramSocketMessageReceivedEventArgs args)
        {
            LogManager.Instance.Write("(+)");

            MessageReceived?.Invoke(sender, args);
        }
    }
}
