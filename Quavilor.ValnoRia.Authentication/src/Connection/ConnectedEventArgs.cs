/*
 * Carries the local and remote host names of a connection to Connected handlers; both are fixed
 * when the object is constructed.
 */
using Windows.Networking;

namespace Quavilor.ValnoRia.Authentication.Connection
{
    public sealed class ConnectedEventArgs
    {
        public HostName LocalHostName { get; private set; }

        public HostName RemoteHostName { get; private set; }

        public ConnectedEventArgs(HostName localHostName, HostName remoteHostName)
        {
            LocalHostName = localHostName;
            RemoteHostName = remoteHostName;
        }
    }
}
