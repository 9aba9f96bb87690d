// Stand-in for Windows.Networking.Connectivity connection profiles: this machine reports the
// loopback interface only, so its one profile is the loopback one, connected with local access
// and no internet access.
using System.Collections.Generic;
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
            return ConnectionProfile.Loopback;
        }

        public static IAsyncOperation<IReadOnlyList<ConnectionProfile>> FindConnectionProfilesAsync(ConnectionProfileFilter pProfileFilter)
        {
            return AsyncInfo.Run(token => Task.FromResult<IReadOnlyList<ConnectionProfile>>(new[] { ConnectionProfile.Loopback }));
        }
    }

    public sealed class ConnectionProfileFilter
    {
        public bool IsConnected { get; set; }
    }

    public sealed class ConnectionProfile
    {
        internal static readonly ConnectionProfile Loopback = new ConnectionProfile();

        private ConnectionProfile()
        {
        }

        public string ProfileName => "Loopback";

        public bool IsWlanConnectionProfile => false;

        public NetworkAdapter NetworkAdapter { get; } = new NetworkAdapter();

        public NetworkConnectivityLevel GetNetworkConnectivityLevel()
        {
            return NetworkConnectivityLevel.LocalAccess;
        }
    }

    public sealed class NetworkAdapter
    {
        internal NetworkAdapter()
        {
        }

        // 24 is the IANA interface type of a software loopback interface.
        public uint IanaInterfaceType => 24;
    }
}
