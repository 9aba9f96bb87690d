/*
 * Stops watching by detaching the watcher's handlers from its advertiser and stopping it, then
 * detaching, disposing and clearing the watcher's own listening socket.
 */
using Quavilor.Foundation.Diagnostics;

namespace Quavilor.ValnoRia.Connection.Udp
{
    public partial class UdpWatcher
    {
        /// <summary>
        /// Stops the advertiser and closes the listening socket; StartWatcher can start both again.
        /// </summary>
        public void StopWatcher()
        {
            LogManager.Instance.Write("(+)");

            if (this.UdpAdvertiser != null)
            {
                // The same handler is detached here from the advertiser and below from the socket;
                // detaching before StopAdvertising keeps messages raised while stopping from
                // reaching the watcher.
                this.UdpAdvertiser.MessageReceived -= datagramSocket_MessageReceived;
                this.UdpAdvertiser.EnumerationCompleted -= udpAdvertiser_EnumerationCompleted;
                this.UdpAdvertiser.StopAdvertising();
            }

            // The advertiser reference is kept, but the socket is cleared, so a second call skips
            // it.
            if (this._datagramSocket != null)
            {
                this._datagramSocket.MessageReceived -= datagramSocket_MessageReceived;
                this._datagramSocket.Dispose();
                this._datagramSocket = null;
            }
        }
    }
}
