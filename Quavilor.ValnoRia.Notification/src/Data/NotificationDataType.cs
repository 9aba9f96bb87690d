/*
 * Kinds of notification data, with Unknown = -1 and None = 0 ahead of them.
 */
namespace Quavilor.ValnoRia.Notification.Data
{
	public enum NotificationDataType
	{
		Unknown = -1,
		None = 0,

		FlowHistory           = 1,
		Notifications         = 2,
	}
}
