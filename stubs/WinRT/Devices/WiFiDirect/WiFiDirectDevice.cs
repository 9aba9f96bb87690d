// Stand-in for Windows.Devices.WiFiDirect (a device): the Wi-Fi Direct devices in range are those
// announced in WiFiDirectDevices.txt in the app data folder, one "mac address|name" a line (the
// phone's stand-in writes its own); a search of the air takes a second. Connecting to an announced
// device gives a connection on the loopback address; a device no longer announced cannot be
// reached.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading;
using System.Threading.Tasks;
using Windows.Devices.Enumeration;
using Windows.Foundation;
using Windows.Networking;

namespace Windows.Devices.WiFiDirect
{
    public enum WiFiDirectDeviceSelectorType
    {
        AssociationEndpoint = 1,
    }

    public enum WiFiDirectConnectionStatus
    {
        Disconnected = 0,
        Connected = 1,
    }

    public enum WiFiDirectPairingProcedure
    {
        GroupOwnerNegotiation = 0,
    }

    public sealed class WiFiDirectConnectionParameters
    {
        public WiFiDirectPairingProcedure PreferredPairingProcedure { get; set; }
    }

    public sealed class WiFiDirectDevice : IDisposable
    {
        private const string AnnouncementFileName = "WiFiDirectDevices.txt";
        private const string IdPrefix = @"WiFiDirect#";

        private WiFiDirectDevice()
        {
        }

        public event TypedEventHandler<WiFiDirectDevice, object> ConnectionStatusChanged;

        public WiFiDirectConnectionStatus ConnectionStatus { get; private set; } = WiFiDirectConnectionStatus.Connected;

        public static string GetDeviceSelector(WiFiDirectDeviceSelectorType type)
        {
            return @"WiFiDirectDevice#" + type;
        }

        /// <summary>
        /// Fails as for a device out of range when the id is not announced.
        /// </summary>
        public static IAsyncOperation<WiFiDirectDevice> FromIdAsync(string deviceId, WiFiDirectConnectionParameters connectionParameters)
        {
            return AsyncInfo.Run(token => Task.Run(() =>
            {
                if (!ReadAnnounced().Any(device => device.Key == deviceId))
                {
                    throw new Exception("The device is not reachable.");
                }

                return new WiFiDirectDevice();
            }, token));
        }

        public IReadOnlyList<EndpointPair> GetConnectionEndpointPairs()
        {
            return new List<EndpointPair> { new EndpointPair(new HostName("127.0.0.1"), new HostName("127.0.0.1")) };
        }

        public void Dispose()
        {
            ConnectionStatus = WiFiDirectConnectionStatus.Disconnected;
        }

        /// <summary>
        /// The devices a search finds, as id and name.
        /// </summary>
        internal static List<KeyValuePair<string, string>> Search()
        {
            Thread.Sleep(1000);
            return ReadAnnounced();
        }

        private static List<KeyValuePair<string, string>> ReadAnnounced()
        {
            var path = Path.Combine(Storage.AppDataFolder.Get(), AnnouncementFileName);
            if (!File.Exists(path))
            {
                return new List<KeyValuePair<string, string>>();
            }

            return File.ReadAllLines(path)
                .Select(line => line.Split(new[] { '|' }, 2))
                .Where(parts => parts.Length == 2)
                .Select(parts => new KeyValuePair<string, string>(IdPrefix + parts[0].Trim().ToLowerInvariant(), parts[1].Trim()))
                .ToList();
        }
    }
}
