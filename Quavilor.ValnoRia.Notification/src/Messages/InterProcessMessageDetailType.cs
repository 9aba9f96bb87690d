/*
 * Detail kinds for inter-process messages, each with an explicit value from 0 to 12.
 */
namespace Quavilor.ValnoRia.Notification.Messages
{
	public enum InterProcessMessageDetailType
	{
		/// <summary>
		/// Invalid is 0, so a default or unset value of this enum reads as Invalid.
		/// </summary>
		Invalid             = 0,
		TextTransfer        = 1,
		FileTransfer        = 2,
		UrlTransfer         = 3,
		GeneralNoti         = 4,
        MobileHotspot       = 5,
        Alarm               = 6,
        IncomingCall        = 7,
        NotificationRemoved = 8,
		SessionUnlock       = 9,
		CleanUp             = 10,
		Disconnected        = 11,
		NotifyChanged       = 12,
	}
}
