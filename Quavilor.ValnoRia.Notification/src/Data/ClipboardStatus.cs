/*
 * Clipboard sharing states. Unknown is -1 and None is 0, and the rest are numbered 1 to 8 in
 * order.
 */
namespace Quavilor.ValnoRia.Notification.Data
{
    public enum ClipboardStatus
    {
        Unknown = -1,
        None = 0,
        Connecting,
        Ready,
        Connected,
        Sharing,
        Failed,
        FailedTurnOnWiFiFromPhone,
        Closed,
        ClosedByUser
    }
}
