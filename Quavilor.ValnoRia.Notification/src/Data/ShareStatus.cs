/*
 * Share states with explicit values from 0 to 7, running from Started to Closed.
 */
namespace Quavilor.ValnoRia.Notification.Data
{
	public enum ShareStatus
	{
		None = 0,
		Started = 1,
		Connecting = 2,
		Ready = 3,
		Sharing = 4,
		Completed = 5,
		Failed = 6,
		Closed = 7
	}
}
