// Stand-in for Windows.Networking.Connectivity connection profiles, with local access and no
// internet access. While the Wi-Fi adapter stand-in has joined a network (its name in
// WiFiConnection.txt in the app data folder), the profile is that Wi-Fi network's; otherwise it
// is the loopback one.
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading.Tasks;
using Windows.Foundation;

namespace Windows.Networking.Connectivity
{
    public enum NetworkConnectivityLevel
    {
        LocalAccess = 1,
        InternetAccess = 3,
    }

    public static partial class NetworkInformation
    {
        public static ConnectionProfile GetInternetConnectionProfile()
        {
            var path = Path.Combine(Windows.Storage.AppDataFolder.Get(), ConnectionProfile.WiFiConnectionFileName);
            var wifiName = File.Exists(path) ? File.ReadAllText(path).Trim() : string.Empty;
            return wifiName.Length > 0 ? new ConnectionProfile(wifiName, true) : ConnectionProfile.Loopback;
        }

        public static IAsyncOperation<IReadOnlyList<ConnectionProfile>> FindConnectionProfilesAsync(ConnectionProfileFilter pProfileFilter)
        {
            return AsyncInfo.Run(token => Task.FromResult<IReadOnlyList<ConnectionProfile>>(new[] { GetInternetConnectionProfile() }));
        }
    }

    public sealed class ConnectionProfileFilter
    {
        public bool IsConnected { get; set; }
    }

    public sealed class ConnectionProfile
    {
        internal const string WiFiConnectionFileName = "WiFiConnection.txt";
        internal static readonly ConnectionProfile Loopback = new ConnectionProfile("Loopback", false);

        internal ConnectionProfile(string profileName, bool isWlanConnectionProfile)
        {
            ProfileName = profileName;
            IsWlanConnectionProfile = isWlanConnectionProfile;
            NetworkAdapter = new NetworkAdapter(isWlanConnectionProfile ? 71u : 24u);
        }

        public string ProfileName { get; }

        public bool IsWlanConnectionProfile { get; }

        public NetworkAdapter NetworkAdapter { get; }

        public NetworkConnectivityLevel GetNetworkConnectivityLevel()
        {
            return NetworkConnectivityLevel.LocalAccess;
        }
    }

    public sealed class NetworkAdapter
    {
        internal NetworkAdapter(uint ianaInterfaceType)
        {
            IanaInterfaceType = ianaInterfaceType;
        }

        // IANA interface types: 24 a software loopback interface, 71 an IEEE 802.11 (Wi-Fi) one.
        public uint IanaInterfaceType { get; }
    }
}
