using Windows.Networking;

namespace Quavilor.ValnoRia.Authentication.Connection
{
    /// <summary>
    /// Why a connection ended. ConnectException covers every connect failure that has no more
    /// specific reason.
    /// </summary>
    public enum DisconnectionReason
    {
        NormalDisconnection = 0,

        NotPaired = 1,

        Unpaired = 2,

        PairingBleFailed = 3,

        ConnectException = 4,
    }

    /// <summary>
    /// The host names can be null or left from an earlier connection when the connect fails before
    /// any host name is set.
    /// </summary>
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
