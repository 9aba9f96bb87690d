/*
 * Clipboard content types. Text is 1 and Image is 2, while HTML is pinned to 4, so no member has
 * the value 3.
 */
namespace Quavilor.ValnoRia.Notification.Data
{
    public enum ClipboardType
    {
        NULL = -1,
        ForSync,
        Text,            //plain text
        Image,           //bitmap
        HTML = 4,
    }
}
