/*
 * Wraps a Native Wifi client handle: the constructor opens it, Dispose closes it, and every
 * interface query or change goes through it. Interfaces enumerates the adapters into WlanInterface
 * objects, each holding a copy of its enumeration entry. These read live state through Query or
 * push radio, profile and connection changes. The Wi-Fi on/off helpers act on every interface at
 * once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Threading;

namespace Quavilor.Devices.WiFi
{
    /// <summary>
    /// Client of the Native Wifi API: a handle, open until Dispose, to the Wi-Fi interfaces and
    /// their radios.
    /// </summary>
    public class WlanClient : IDisposable
    {
        /// <summary>
        /// Zero after Dispose; later calls then pass the zero handle to the API.
        /// </summary>
        private IntPtr clientHandle;

        public WlanClient()
        {
            Wlan.ThrowIfError(Wlan.WlanOpenHandle(Wlan.ClientVersion, IntPtr.Zero, out _, out clientHandle));
        }

        public IEnumerable<WlanInterface> Interfaces
        {
            get
            {
                // Enumerated afresh on each read, so every access costs a native call and reflects
                // the current adapters.
                Wlan.ThrowIfError(Wlan.WlanEnumInterfaces(clientHandle, IntPtr.Zero, out var list));
                try
                {
                    // Two DWORDs (the count and the index) come before the entries.
                    var size = Marshal.SizeOf<Wlan.WlanInterfaceInfo>();
                    // With the 532-byte entry (16 for the GUID, 512 for the description, 4 for the
                    // state), entry 2 starts at 8 + 2 × 532 = 1072. ToList copies every entry
                    // before the finally frees the buffer, which a lazy sequence would read after
                    // freeing.
                    return Enumerable.Range(0, Marshal.ReadInt32(list))
                        .Select(i => new WlanInterface(this, Marshal.PtrToStructure<Wlan.WlanInterfaceInfo>(list + 8 + i * size)))
                        .ToList();
                }
                finally
                {
                    Wlan.WlanFreeMemory(list);
                }
            }
        }

        public bool IsWiFiOn()
        {
            // True when any interface's first radio reports its software state as on; false when
            // there are no interfaces.
            return Interfaces.Any(wlanInterface => wlanInterface.RadioState == Wlan.Dot11RadioState.On);
        }

        /// <summary>
        /// The result only says whether an interface existed; a failing set throws instead.
        /// </summary>
        public bool TurnOnWiFi()
        {
            return SetRadioState(Wlan.Dot11RadioState.On);
        }

        public bool TurnOffWiFi()
        {
            return SetRadioState(Wlan.Dot11RadioState.Off);
        }

        public void Dispose()
        {
            // A second Dispose finds the zero handle and does nothing.
            if (clientHandle != IntPtr.Zero)
            {
                Wlan.WlanCloseHandle(clientHandle, IntPtr.Zero);
                clientHandle = IntPtr.Zero;
            }
        }

        private bool SetRadioState(Wlan.Dot11RadioState state)
        {
            // Listed once so the count matches the interfaces changed; an exception on one
            // interface stops the rest.
            var interfaces = Interfaces.ToList();
            interfaces.ForEach(wlanInterface => wlanInterface.SetRadioState(state));
            return interfaces.Count > 0;
        }

        /// <summary>
        /// A Wi-Fi interface of the client.
        /// </summary>
        public class WlanInterface
        {
            private readonly WlanClient client;
            private Wlan.WlanInterfaceInfo info;

            internal WlanInterface(WlanClient client, Wlan.WlanInterfaceInfo info)
            {
                this.client = client;
                this.info = info;
            }

            /// <summary>
            /// NetworkInterface ids are GUIDs in braces, hence the "B" format; null when no adapter
            /// matches.
            /// </summary>
            public string InterfaceName => NetworkInterface.GetAllNetworkInterfaces()
                .FirstOrDefault(networkInterface => string.Equals(networkInterface.Id, info.interfaceGuid.ToString("B"), StringComparison.OrdinalIgnoreCase))?.Name;

            public string InterfaceDescription => info.interfaceDescription;

            public Wlan.WlanInterfaceState InterfaceState => (Wlan.WlanInterfaceState)Query(Wlan.WlanIntfOpcode.InterfaceState, Marshal.ReadInt32);

            public Wlan.WlanConnectionAttributes CurrentConnection => Query(Wlan.WlanIntfOpcode.CurrentConnection, Marshal.PtrToStructure<Wlan.WlanConnectionAttributes>);

            // The software state of the first PHY, after the PHY count.
            internal Wlan.Dot11RadioState RadioState => Query(Wlan.WlanIntfOpcode.RadioState, data => Marshal.PtrToStructure<Wlan.WlanPhyRadioState>(data + 4)).dot11SoftwareRadioState;

            public Wlan.WlanReasonCode SetProfile(Wlan.WlanProfileFlags flags, string profileXml, bool overwrite)
            {
                // The call's own result is checked; the reason code is handed back unchecked.
                Wlan.ThrowIfError(Wlan.WlanSetProfile(client.clientHandle, ref info.interfaceGuid, flags, profileXml, null, overwrite, IntPtr.Zero, out var reasonCode));
                return reasonCode;
            }

            /// <summary>
            /// Connects and waits up to the timeout (milliseconds) for the connection to complete.
            /// </summary>
            public bool ConnectSynchronously(Wlan.WlanConnectionMode connectionMode, Wlan.Dot11BssType bssType, string profile, int connectTimeout)
            {
                // The SSID and BSSID pointers and the flags stay zero; only the profile name is
                // given.
                var parameters = new Wlan.WlanConnectionParameters { wlanConnectionMode = connectionMode, profile = profile, dot11BssType = bssType };
                Wlan.ThrowIfError(Wlan.WlanConnect(client.clientHandle, ref info.interfaceGuid, ref parameters, IntPtr.Zero));
                var deadline = DateTime.UtcNow.AddMilliseconds(connectTimeout);
                // The || short-circuits, so the profile is only queried once the state is
                // Connected. Polling every 100 ms, a 5000 ms timeout gives about 50 checks; a
                // timeout of 0 or less returns false unless the first check already passes.
                while (InterfaceState != Wlan.WlanInterfaceState.Connected || CurrentConnection.profileName != profile)
                {
                    if (DateTime.UtcNow >= deadline)
                    {
                        return false;
                    }

                    Thread.Sleep(100);
                }

                return true;
            }

            public void DeleteProfile(string profileName)
            {
                Wlan.ThrowIfError(Wlan.WlanDeleteProfile(client.clientHandle, ref info.interfaceGuid, profileName, IntPtr.Zero));
            }

            internal void SetRadioState(Wlan.Dot11RadioState state)
            {
                // dwPhyIndex stays 0, so the request names the first PHY and carries only a
                // software state.
                var radioState = new Wlan.WlanPhyRadioState { dot11SoftwareRadioState = state };
                Wlan.ThrowIfError(Wlan.WlanSetInterface(client.clientHandle, ref info.interfaceGuid, Wlan.WlanIntfOpcode.RadioState, Marshal.SizeOf(radioState), ref radioState, IntPtr.Zero));
            }

            private T Query<T>(Wlan.WlanIntfOpcode opCode, Func<IntPtr, T> read)
            {
                // The data size is discarded, so read must know the layout, and it must copy what
                // it needs, because the buffer is freed right after.
                Wlan.ThrowIfError(Wlan.WlanQueryInterface(client.clientHandle, ref info.interfaceGuid, opCode, IntPtr.Zero, out _, out var data, IntPtr.Zero));
                try
                {
                    return read(data);
                }
                finally
                {
                    Wlan.WlanFreeMemory(data);
                }
            }
        }
    }
}
