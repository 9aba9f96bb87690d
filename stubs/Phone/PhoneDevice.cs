// Stand-in for the phone: its identity (a Bluetooth address and the device id made from it, as
// the PC makes one), the PCs it is paired with, and its two listeners on the loopback address: the
// UDP discovery answer and the authentication connection (TCP), where it plays the phone's side of
// pairing and of authentication.
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Quavilor.Devices.Bluetooth;

namespace Phone
{
    public sealed class PhoneDevice : IDisposable
    {
        private readonly TcpListener listener;
        private DiscoveryResponder discovery;

        /// <param name="maxPcs">how many PCs the phone pairs with: a PC is refused with "maximum devices registered" while the phone is paired with that many others</param>
        /// <param name="wrongSkHmac">answers each authentication with an skHMAC made with a key the PC doesn't hold</param>
        public PhoneDevice(string macAddress, string deviceName, int authenticationPort, int notificationPort, string pairedPcsFile, int maxPcs, bool wrongSkHmac)
        {
            MacAddress = macAddress;
            DeviceId = BluetoothInformation.GetDeviceIdFromMac(macAddress);
            DeviceName = deviceName;
            NotificationPort = notificationPort;
            PairedPcs = new PairedPcs(pairedPcsFile);
            MaxPcs = maxPcs;
            WrongSkHmac = wrongSkHmac;
            listener = new TcpListener(IPAddress.Loopback, authenticationPort);
        }

        public string MacAddress { get; }

        public string DeviceId { get; }

        public string DeviceName { get; }

        /// <summary>
        /// The port of the authentication connection, once started.
        /// </summary>
        public int AuthenticationPort { get; private set; }

        public int NotificationPort { get; }

        public PairedPcs PairedPcs { get; }

        public int MaxPcs { get; }

        public bool WrongSkHmac { get; }

        /// <summary>
        /// The PIN of the last pairing.
        /// </summary>
        public string Pin { get; internal set; }

        /// <summary>
        /// The session key of the last authentication.
        /// </summary>
        public byte[] SessionKey { get; set; }

        public void Start()
        {
            listener.Start();
            AuthenticationPort = ((IPEndPoint)listener.LocalEndpoint).Port;
            discovery = new DiscoveryResponder(this);
            _ = AcceptAsync();
        }

        private async Task AcceptAsync()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = await listener.AcceptTcpClientAsync();
                }
                catch (Exception) when (discovery == null)
                {
                    return;
                }

                _ = new AuthenticationSession(this, client).RunAsync();
            }
        }

        public void Dispose()
        {
            discovery?.Dispose();
            discovery = null;
            listener.Stop();
        }
    }
}
