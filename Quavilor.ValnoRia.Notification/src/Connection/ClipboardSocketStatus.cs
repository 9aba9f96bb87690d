/*
 * Lifecycle states of the clipboard socket connection, from None through connecting, connected and
 * disconnecting.
 */
using Quavilor.ValnoRia.Notification.Managers;
using Quavilor.ValnoRia.Notification.Data;

namespace Quavilor.ValnoRia.Notification.Connection
{
    public enum ClipboardSocketStatus
    {
        None,
        Connecting,
        Connected,
        Disconnecting,
        Disconnected,
    }
}
