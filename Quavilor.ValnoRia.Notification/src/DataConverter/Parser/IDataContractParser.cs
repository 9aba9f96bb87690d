/*
 * Parse takes no arguments, so each implementation works from data it already holds.
 */
using Quavilor.ValnoRia.Notification.Data;

namespace Quavilor.ValnoRia.Notification.DataConverter.Parser
{
	public interface IDataContractParser
	{
		NotificationData Parse();
	}
}
