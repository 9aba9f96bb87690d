/*
 * Kinds of clipboard event request, with None as the default.
 */
namespace Quavilor.ValnoRia.Notification.Data
{
    public enum ClipboardEventRequestType
    {
        None,
        Register,
        Deregister,
    }
}
