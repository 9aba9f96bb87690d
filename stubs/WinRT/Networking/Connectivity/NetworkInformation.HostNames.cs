// Stand-in for the host names of Windows.Networking.Connectivity.NetworkInformation: the loopback
// address only, with a 32-bit prefix, so a subnet broadcast address worked out from it is
// 127.0.0.1 itself and nothing sent there leaves the machine.
using System.Collections.Generic;
using System.Net;

namespace Windows.Networking.Connectivity
{
    public static partial class NetworkInformation
    {
        public static IReadOnlyList<HostName> GetHostNames()
        {
            return new[] { new HostName(IPAddress.Loopback.ToString(), new IPInformation(32)) };
        }
    }

    public sealed class IPInformation
    {
        internal IPInformation(byte prefixLength)
        {
            PrefixLength = prefixLength;
        }

        public byte? PrefixLength { get; }
    }
}
