/*
 * Exercises the connection layer. A minimal ConnectionBase subclass over a stream socket checks
 * keep-alive sending, dropping a silent peer and stripping keep-alive bytes. The UDP tests run
 * discovery against a local UdpClient that answers for the phone, and check the request contents,
 * the filtering of replies by id and by decryption, and completion when nobody answers. The
 * remaining tests check the subnet mask and broadcast address arithmetic in UdpAdvertiser and the
 * conversion of a USB interface path to an instance id. Within bounds each awaited network
 * operation so that a missing reply fails the test instead of hanging it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Quavilor.Security.ExchangeActiveSyncProvisioning;
using Quavilor.ValnoRia.Connection;
using Quavilor.ValnoRia.Connection.Udp;
using Quavilor.ValnoRia.Connection.Usb;
using Windows.Networking;
using Windows.Networking.Sockets;
using Windows.Storage.Streams;
using Xunit;

namespace Tests
{
    public class ConnectionTests
    {
        private const string PhoneId = "PHONE001";

        private static async Task<T> Within<T>(Task<T> task, int seconds)
        {
            // WhenAny returns whichever task finishes first, so if the delay wins, Assert.Same
            // fails after the given seconds, while the original task keeps running.
            Assert.Same(task, await Task.WhenAny(task, Task.Delay(TimeSpan.FromSeconds(seconds))));
            return await task;
        }

        [Fact]
        public async Task AStreamLinkSendsKeepAlivesAndDropsAPeerSilentFor45Seconds()
        {
            // Port 0 lets the system choose a free port, which is read back from LocalEndpoint.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port.ToString();

            using (var link = new KeepAliveLink(true))
            {
                await link.ConnectAsync(StreamSocketConnectionModel.Create(new HostName("127.0.0.1"), port));
                using (var peer = await listener.AcceptTcpClientAsync())
                {
                    var watch = Stopwatch.StartNew();
                    // The peer never writes, so only the link's own timeout can close the socket,
                    // and ReadToEndAsync ends when that happens.
                    var received = await Within(ReadToEndAsync(peer.GetStream()), 50);

                    // The drop is expected 44 to 50 seconds after accepting, which brackets 45
                    // seconds of silence.
                    Assert.InRange(watch.Elapsed.TotalSeconds, 44, 50);
                    // Keep-alives arrive as FF FE pairs, so even positions hold FF and odd
                    // positions hold FE, and 4 to 6 bytes allows for two or three pairs.
                    Assert.InRange(received.Length, 4, 6);
                    Assert.All(received.Select((b, i) => i % 2 == 0 ? b == 0xFF : b == 0xFE), Assert.True);
                    Assert.False(link.IsConnected);
                }
            }

            listener.Stop();
        }

        private static async Task<byte[]> ReadToEndAsync(NetworkStream stream)
        {
            var received = new List<byte>();
            var buffer = new byte[16];
            int read;
            // ReadAsync returns 0 only at the end of the stream, which here means the link closed
            // the socket.
            while ((read = await stream.ReadAsync(buffer, 0, buffer.Length)) > 0)
            {
                received.AddRange(buffer.Take(read));
            }

            return received.ToArray();
        }

        [Fact]
        public async Task UdpDiscoveryFindsThePhoneThatAnswersWithTheIdSought()
        {
            var found = new TaskCompletionSource<ConnectionInformation>();
            EventHandler<ConnectionInformation> onFound = (sender, device) => found.TrySetResult(device);
            UdpConnection.Instance.DeviceFound += onFound;
            // The fake phone binds 45919, where the watcher's search request arrives, and it sends
            // replies to 45920.
            using (var phone = new UdpClient(new IPEndPoint(IPAddress.Loopback, 45919)))
            {
                UdpConnection.Instance.StartSpecificDeviceWatcher(PhoneId, string.Empty, 1, 5);

                // The first datagram is the search request, which names the id sought and the
                // local system's id.
                var request = UdpAdvertisingMessage.Create((await Within(phone.ReceiveAsync(), 5)).Buffer);
                Assert.Equal(PhoneId, request.DeviceIdToFind);
                Assert.Equal(LocalDeviceInformation.GetLocalSystemId(), request.DeviceId);

                // The other id's reply is sent first, and since TrySetResult keeps only the first
                // device reported, the PhoneId assertion shows that reply was ignored.
                foreach (var id in new[] { "OTHER001", PhoneId })
                {
                    var reply = new UdpAdvertisingMessage(id, string.Empty, "Phone").ToEncryptedBytes();
                    await phone.SendAsync(reply, reply.Length, new IPEndPoint(IPAddress.Loopback, 45920));
                }

                var phoneFound = await Within(found.Task, 5);
                Assert.Equal(PhoneId, phoneFound.DeviceId);
                Assert.Equal("127.0.0.1", phoneFound.RemoteAddress);
                // The replies set no ports, so the test expects the message's defaults of 45921
                // and 45922.
                Assert.Equal(45921, phoneFound.PortNumber);
                Assert.Equal(45922, phoneFound.NotificationPortNumber);
            }

            // UdpConnection.Instance is shared, so the handler is removed and the watcher stopped
            // for later tests.
            UdpConnection.Instance.DeviceFound -= onFound;
            UdpConnection.Instance.StopSpecificDeviceWatcher();
        }

        [Fact]
        public async Task UdpDiscoveryCompletesWhenNoPhoneAnswers()
        {
            var completed = new TaskCompletionSource<bool>();
            EventHandler<object> onCompleted = (sender, e) => completed.TrySetResult(true);
            UdpConnection.Instance.EnumerationCompleted += onCompleted;

            // Nothing answers here, so the only way the task completes is the EnumerationCompleted
            // event, which must fire within 5 seconds.
            UdpConnection.Instance.StartSpecificDeviceWatcher(PhoneId, "127.0.0.1", 1, 2);

            Assert.True(await Within(completed.Task, 5));
            UdpConnection.Instance.EnumerationCompleted -= onCompleted;
        }

        /// <summary>
        /// Worked cases: FFFE0102FFFD loses FFFE at the front and FFFD at the end, leaving 0102. In
        /// 01FFFE02 the pair is in the middle and stays. A lone FF is kept. A bare FFFE strips to
        /// nothing, yet it counts as remaining only when keep-alive is off.
        /// </summary>
        [Theory]
        [InlineData(true, "FFFE0102FFFD", "0102", true)]
        [InlineData(true, "FFFDFFFE01FFFE", "01", true)]
        [InlineData(true, "01FFFE02", "01FFFE02", true)]
        [InlineData(true, "FF01", "FF01", true)]
        [InlineData(true, "FFFE", "", false)]
        [InlineData(false, "FFFE", "", true)]
        public void KeepAlivesAreStrippedFromTheEndsOfReceivedBytes(bool isKeepAlive, string receivedHex, string strippedHex, bool remains)
        {
            using (var link = new KeepAliveLink(isKeepAlive))
            {
                Assert.Equal(Hex(strippedHex), link.Strip(Hex(receivedHex)));
                Assert.Equal(remains, link.Remains(Hex(receivedHex)));
            }
        }

        private static byte[] Hex(string hex)
        {
            // Two hex digits make each byte, and an empty string gives an empty array.
            return Enumerable.Range(0, hex.Length / 2).Select(i => Convert.ToByte(hex.Substring(i * 2, 2), 16)).ToArray();
        }

        [Fact]
        public void OnlyDatagramsEncryptedWithTheSharedKeyGiveADevice()
        {
            var message = new UdpAdvertisingMessage(PhoneId, string.Empty, "Phone");
            Assert.Contains("\"portNumber\":45921", message.ToJson());
            Assert.Contains("\"deviceType\":\"3\"", message.ToJson());

            // CreateWatcher returns a base type, and the cast gives access to
            // GetConnectionInformation.
            var watcher = (UdpWatcher)UdpWatcher.CreateWatcher(0, 0, string.Empty);
            Assert.Equal(PhoneId, watcher.GetConnectionInformation(message.ToEncryptedBytes()).DeviceId);
            // Five bytes, a 16-byte block not produced by ToEncryptedBytes, and null are each
            // expected to give null instead of throwing.
            Assert.Null(watcher.GetConnectionInformation(Hex("0102030405")));
            Assert.Null(watcher.GetConnectionInformation(Hex("000102030405060708090A0B0C0D0E0F")));
            Assert.Null(watcher.GetConnectionInformation(null));
        }

        [Fact]
        public void BroadcastAddressesComeFromThePrefixLength()
        {
            var advertiser = UdpAdvertiser.CreateAdvertiser(45919, string.Empty, PhoneId, 1, 1);

            // A 20-bit prefix sets the top 20 of 32 bits, which gives 255.255.240.0.
            Assert.Equal(IPAddress.Parse("255.255.240.0"), advertiser.GetSubnetMask(20, 32));
            Assert.Equal(IPAddress.Parse("192.0.2.255"), advertiser.GetBroadcastAddress(IPAddress.Parse("192.0.2.10"), advertiser.GetSubnetMask(24, 32)));
            Assert.Equal("127.0.0.1", advertiser.GetBroadcastAddress(Windows.Networking.Connectivity.NetworkInformation.GetHostNames().Single()));
            Assert.Equal(string.Empty, advertiser.GetBroadcastAddress(new HostName("192.0.2.10")));
            Assert.Throws<ArgumentException>(() => advertiser.GetSubnetMask(1, 32));
            // A mask built for 128 bits cannot be applied to an IPv4 address.
            Assert.Throws<ArgumentException>(() => advertiser.GetBroadcastAddress(IPAddress.Parse("192.0.2.10"), advertiser.GetSubnetMask(64, 128)));
        }

        [Fact]
        public void UsbDevicePathsTurnIntoInstanceIds()
        {
            // The leading \\?\ and the trailing interface GUID are dropped, and the # separators
            // become backslashes.
            Assert.Equal(@"USB\VID_04E8&PID_6860\SERIAL1", UsbConnection.Instance.ConvertUsbPathToUsbId(@"\\?\USB#VID_04E8&PID_6860#SERIAL1#{00000000-0000-0000-0000-000000000001}"));
        }

        /// <summary>
        /// The smallest connection on ConnectionBase, shaped like those of Quavilor.ValnoRia.Notification and 009: a stream
        /// socket whose Dispose stops the keep-alive timers and closes the socket.
        /// </summary>
        private sealed class KeepAliveLink : ConnectionBase
        {
            private readonly StreamSocket socket = new StreamSocket();

            internal KeepAliveLink(bool isKeepAlive)
            {
                IsKeepAlive = isKeepAlive;
            }

            internal async Task ConnectAsync(StreamSocketConnectionModel model)
            {
                await model.ConnectAsync(socket);
                // The keep-alive timer starts only once the socket is connected and the link is
                // marked connected.
                IsConnected = true;
                StartKeepAliveTimer();
            }

            /// <summary>
            /// These two members expose ConnectionBase's keep-alive helpers to the theory above.
            /// </summary>
            internal byte[] Strip(byte[] bytes) => RemoveKeepAlivePacket(bytes);

            internal bool Remains(byte[] bytes) => IsPacketRemainedAfterRemoveKeepAlivePacket(bytes);

            /// <summary>
            /// Any send failure disposes the link, which stops its timers and marks it
            /// disconnected.
            /// </summary>
            public override async Task SendPacketAsync(byte[] packet)
            {
                try
                {
                    var writer = new DataWriter(socket.OutputStream);
                    writer.WriteBytes(packet);
                    await writer.StoreAsync();
                    // Detaching means the abandoned writer no longer owns the socket's output
                    // stream, which later sends reuse.
                    writer.DetachStream();
                }
                catch (Exception)
                {
                    Dispose();
                }
            }

            public override void Dispose()
            {
                // The timers stop before the socket closes, so no keep-alive is sent on a closed
                // socket.
                StopKeepAliveTimer();
                IsConnected = false;
                socket.Dispose();
            }
        }
    }
}
