/*
 * Detaches the connection-received handler from the socket listener, if one exists; the listener
 * field itself stays set.
 */
namespace Quavilor.ValnoRia.Notification.Connection
{
    public partial class NotificationConnection
    {
        private void ReleaseConnectionReceivedEvent()
        {
            if (socketListener != null)
            {
                socketListener.ConnectionReceived -= OnConnectionReceived;
            }
        }
    }
}
