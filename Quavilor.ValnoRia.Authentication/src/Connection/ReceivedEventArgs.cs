/*
 * Hands one received frame, together with the connection's host names, to Received handlers. The
 * [ReadOnlyArray] attribute marks receivedData as an input-only array for callers across the
 * Windows Runtime boundary.
 */
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Networking;

namespace Quavilor.ValnoRia.Authentication.Connection
{
    public sealed class ReceivedEventArgs
    {
        public HostName LocalHostName { get; private set; }

        public HostName RemoteHostName { get; private set; }

        public byte[] ReceivedData { get; private set; }

        public ReceivedEventArgs(HostName localHostName, HostName remoteHostName, [ReadOnlyArray] byte[] receivedData)
        {
            LocalHostName = localHostName;
            RemoteHostName = remoteHostName;
            ReceivedData = receivedData;
        }
    }
}
