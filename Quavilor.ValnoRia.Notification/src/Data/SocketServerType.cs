/*
 * Socket server kinds, numbered implicitly from None = 0 to Clipboard = 3.
 */
namespace Quavilor.ValnoRia.Notification.Data
{
	public enum SocketServerType
	{
		None = 0,
		FileShare,
		FileShareConnectionCheck,
		Clipboard
	}
}
