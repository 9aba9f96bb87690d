// Stand-in for Windows.Networking.EndpointPair: the local and the remote host of a connection.
namespace Windows.Networking
{
    public sealed class EndpointPair
    {
        public EndpointPair(HostName localHostName, HostName remoteHostName)
        {
            LocalHostName = localHostName;
            RemoteHostName = remoteHostName;
        }

        public HostName LocalHostName { get; }

        public HostName RemoteHostName { get; }
    }
}
