// The Wi-Fi adapter behind this client is a plain stand-in (wlanapi on Windows): one interface
// whose radio is the Wi-Fi radio of Windows.Devices.Radios, with its profiles kept in memory. The
// network it joins is named in WiFiConnection.txt in the app data folder, where the connection
// profile stand-in of Windows.Networking.Connectivity reads it. No network is joined.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Windows.Devices.Radios;

namespace Quavilor.Devices.WiFi
{
    /// <summary>
    /// Client of the Wi-Fi adapter: its interfaces and its radio.
    /// </summary>
    public class WlanClient : IDisposable
    {
        private static readonly WlanInterface wlanInterface = new WlanInterface();

        public IEnumerable<WlanInterface> Interfaces => new[] { wlanInterface };

        public bool IsWiFiOn()
        {
            return GetWiFiRadio().State == RadioState.On;
        }

        public bool TurnOnWiFi()
        {
            return GetWiFiRadio().SetStateAsync(RadioState.On).AsTask().Result == RadioAccessStatus.Allowed;
        }

        public bool TurnOffWiFi()
        {
            return GetWiFiRadio().SetStateAsync(RadioState.Off).AsTask().Result == RadioAccessStatus.Allowed;
        }

        public void Dispose()
        {
        }

        private static Radio GetWiFiRadio()
        {
            return Radio.GetRadiosAsync().AsTask().Result.First(radio => radio.Kind == RadioKind.WiFi);
        }

        /// <summary>
        /// A Wi-Fi interface: the names of its stored profiles, and the profile it is connected with.
        /// </summary>
        public class WlanInterface
        {
            private readonly HashSet<string> profiles = new HashSet<string>();
            private readonly object profileLock = new object();

            internal WlanInterface()
            {
            }

            private static string ConnectionPath => Path.Combine(Windows.Storage.ApplicationData.Current.LocalFolder.Path, "WiFiConnection.txt");

            private string ConnectedProfile
            {
                get => File.Exists(ConnectionPath) ? File.ReadAllText(ConnectionPath) : null;
                set
                {
                    if (value == null)
                    {
                        File.Delete(ConnectionPath);
                    }
                    else
                    {
                        File.WriteAllText(ConnectionPath, value);
                    }
                }
            }

            public string InterfaceName => "Wi-Fi";

            public string InterfaceDescription => "Wi-Fi adapter (stand-in)";

            /// <summary>
            /// The connection ends when the radio is off.
            /// </summary>
            public Wlan.WlanInterfaceState InterfaceState
            {
                get
                {
                    lock (profileLock)
                    {
                        if (GetWiFiRadio().State != RadioState.On)
                        {
                            ConnectedProfile = null;
                        }

                        return ConnectedProfile != null ? Wlan.WlanInterfaceState.Connected : Wlan.WlanInterfaceState.Disconnected;
                    }
                }
            }

            public Wlan.WlanConnectionAttributes CurrentConnection => new Wlan.WlanConnectionAttributes { isState = InterfaceState, profileName = ConnectedProfile };

            /// <summary>
            /// Stores the profile by the name its XML gives.
            /// </summary>
            public Wlan.WlanReasonCode SetProfile(Wlan.WlanProfileFlags flags, string profileXml, bool overwrite)
            {
                var root = XDocument.Parse(profileXml).Root;
                var name = root.Element(root.Name.Namespace + "name").Value;
                lock (profileLock)
                {
                    profiles.Add(name);
                }

                return Wlan.WlanReasonCode.Success;
            }

            /// <summary>
            /// Connects with a stored profile; false when there is none of that name. A powered-down
            /// interface fails with a Win32Exception.
            /// </summary>
            public bool ConnectSynchronously(Wlan.WlanConnectionMode connectionMode, Wlan.Dot11BssType bssType, string profile, int connectTimeout)
            {
                if (GetWiFiRadio().State != RadioState.On)
                {
                    throw new Win32Exception("The wireless local area network interface is powered down.");
                }

                lock (profileLock)
                {
                    if (!profiles.Contains(profile))
                    {
                        return false;
                    }

                    ConnectedProfile = profile;
                    return true;
                }
            }

            /// <summary>
            /// Deleting the profile of the current connection disconnects.
            /// </summary>
            public void DeleteProfile(string profileName)
            {
                lock (profileLock)
                {
                    profiles.Remove(profileName);
                    if (ConnectedProfile == profileName)
                    {
                        ConnectedProfile = null;
                    }
                }
            }
        }
    }
}
