/*
 * Notification categories with fixed codes that leave gaps, so each value is set explicitly rather
 * than by position.
 */
namespace Quavilor.ValnoRia.Notification.Data
{
	public enum NotificationCategory
	{
		Unknown = -1,
		System = 0,
		Message = 1,
		General = 3,
		ReplyMessage = 10,
		ReplyMessenger = 19,
		MessageText = 22,
		MissedCall = 28,
		/// <summary>
		/// Removed is 99, just below the block that starts at 100.
		/// </summary>
		Removed = 99,
		IncomingCall = 100,
		Alarm = 101,
		URL = 102,
		Text = 103,
		File = 104,
		Information = 105,
		DeviceStatus = 106,
	}
}
