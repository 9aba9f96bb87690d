// Stand-in for the network status event of Windows.Networking.Connectivity.NetworkInformation:
// raised when the connection profile changes, that is when the Wi-Fi network the adapter stand-in
// joined changes (WiFiConnection.txt in the app data folder, read every 100 ms once a handler is
// added); the loopback interface never changes.
using System.IO;
using System.Threading;

namespace Windows.Networking.Connectivity
{
    public delegate void NetworkStatusChangedEventHandler(object sender);

    public static partial class NetworkInformation
    {
        private static readonly object statusLock = new object();
        private static NetworkStatusChangedEventHandler networkStatusChanged;
        private static Timer statusTimer;
        private static string lastProfileName;

        public static event NetworkStatusChangedEventHandler NetworkStatusChanged
        {
            add
            {
                lock (statusLock)
                {
                    if (statusTimer == null)
                    {
                        lastProfileName = GetInternetConnectionProfile().ProfileName;
                        statusTimer = new Timer(state => CheckStatus(), null, 100, 100);
                    }

                    networkStatusChanged += value;
                }
            }
            remove
            {
                lock (statusLock)
                {
                    networkStatusChanged -= value;
                }
            }
        }

        private static void CheckStatus()
        {
            try
            {
                var profileName = GetInternetConnectionProfile().ProfileName;
                lock (statusLock)
                {
                    if (profileName == lastProfileName)
                    {
                        return;
                    }

                    lastProfileName = profileName;
                }
            }
            catch (IOException)
            {
                return;
            }

            networkStatusChanged?.Invoke(null);
        }
    }
}
