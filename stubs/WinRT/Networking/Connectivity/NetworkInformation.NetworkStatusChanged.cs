// Stand-in for the network status event of Windows.Networking.Connectivity.NetworkInformation:
// the loopback interface, the only one reported, never changes, so the event is never raised.
namespace Windows.Networking.Connectivity
{
    public delegate void NetworkStatusChangedEventHandler(object sender);

    public static partial class NetworkInformation
    {
        public static event NetworkStatusChangedEventHandler NetworkStatusChanged;
    }
}
