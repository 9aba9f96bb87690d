// Stand-in for Windows.Networking.Proximity: the Wi-Fi stand-in adapter supports Wi-Fi Direct
// peer browsing.
using System;

namespace Windows.Networking.Proximity
{
    [Flags]
    public enum PeerDiscoveryTypes
    {
        None = 0,
        Browse = 1,
    }

    public static class PeerFinder
    {
        public static PeerDiscoveryTypes SupportedDiscoveryTypes => PeerDiscoveryTypes.Browse;
    }
}
