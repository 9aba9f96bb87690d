/*
 * Socket connection states. None is 0, so a default value means no state yet, and the
 * connection-check states come before the main connection states.
 */
using Quavilor.Foundation.Diagnostics;
using Quavilor.ValnoRia.Notification.Data;
using Quavilor.ValnoRia.Notification.Managers;
using Windows.Data.Json;
using Windows.Storage;

namespace Quavilor.ValnoRia.Notification.Connection
{
    public enum SocketStatus
    {
        None = 0,
        ConnectionCheckSocketConnecting,
        ConnectionCheckSocketConnected,
        Connecting,
        Connected,
        Disconnecting,
        Disconnected,
    }
}
