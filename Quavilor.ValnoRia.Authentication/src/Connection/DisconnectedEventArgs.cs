/*
 * Carries the host names and the DisconnectionReason to Disconnected handlers, fixed at
 * construction. LocalHostName is null for the NotPaired case raised when Connect receives a null
 * host.
 */
using Windows.Networking;

namespace Quavilor.ValnoRia.Authentication.Connection
{
    public sealed class DisconnectedEventArgs
    {
        public HostName LocalHostName { get; private set; }

        public HostName RemoteHostName { get; private set; }

        public DisconnectionReason Reason { get; private set; }

        public DisconnectedEventArgs(HostName localHostName, HostName remoteHostName, DisconnectionReason reason)
        {
            LocalHostName = localHostName;
            RemoteHostName = remoteHostName;
            Reason = reason;
        }
    }
}
