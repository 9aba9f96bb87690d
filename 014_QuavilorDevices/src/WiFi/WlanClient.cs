// The Wi-Fi adapter behind this client is a plain stand-in (wlanapi on Windows): one interface
// whose radio is the Wi-Fi radio of Windows.Devices.Radios, with its profiles and its connection
// kept in memory. No network is joined.
using System;
using System.Collections.Generic;
using System.ComponentModel;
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
            private string connectedProfile;

            internal WlanInterface()
            {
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
                            connectedProfile = null;
                        }

                        return connectedProfile != null ? Wlan.WlanInterfaceState.Connected : Wlan.WlanInterfaceState.Disconnected;
                    }
                }
            }

            public Wlan.WlanConnectionAttributes CurrentConnection => new Wlan.WlanConnectionAttributes { isState = InterfaceState, profileName = connectedProfile };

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

                    connectedProfile = profile;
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
                    if (connectedProfile == profileName)
                    {
                        connectedProfile = null;
                    }
                }
            }
        }
    }
}
