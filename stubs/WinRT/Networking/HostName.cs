// Stand-in for Windows.Networking.HostName: a host name or IP address in text form. Those that
// network information reports carry the IP information of their interface.
using System.Net;
using System.Net.Sockets;
using Windows.Networking.Connectivity;

namespace Windows.Networking
{
    public enum HostNameType
    {
        DomainName,
        Ipv4,
        Ipv6,
    }

    public sealed class HostName
    {
        public HostName(string hostName)
        {
            DisplayName = hostName;
            if (IPAddress.TryParse(hostName, out var address))
            {
                Type = address.AddressFamily == AddressFamily.InterNetworkV6 ? HostNameType.Ipv6 : HostNameType.Ipv4;
            }
        }

        internal HostName(string hostName, IPInformation ipInformation)
            : this(hostName)
        {
            IPInformation = ipInformation;
        }

        public string DisplayName { get; }

        public HostNameType Type { get; }

        public IPInformation IPInformation { get; }

        public override string ToString()
        {
            return DisplayName;
        }
    }
}
