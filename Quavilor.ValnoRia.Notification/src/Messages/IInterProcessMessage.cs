/*
 * Contract for messages that expose a group string and a tag string.
 */
using System;

namespace Quavilor.ValnoRia.Notification.Messages
{
	public interface IInterProcessMessage
	{
		String GetGroup();
		String GetTag();
	}
}
