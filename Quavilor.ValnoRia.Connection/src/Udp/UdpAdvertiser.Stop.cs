/*
 * Stops advertising by halting its timer, then unhooking, disposing and clearing the datagram
 * socket; a socket already cleared is skipped.
 */
using Quavilor.Foundation.Diagnostics;

namespace Quavilor.ValnoRia.Connection.Udp
{
    public partial class UdpAdvertiser
    {
        public void StopAdvertising()
        {
            LogManager.Instance.Write("(+)");

            StopAdvertisingTimer();

            if (datagramSocket != null)
            {
                datagramSocket.MessageReceived -= datagramSocket_MessageReceived;
                datagramSocket.Dispose();
                datagramSocket = null;
            }
        }
    }
}
