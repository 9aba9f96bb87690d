/*
 * Mirroring control steps, numbered implicitly from 1 (INIT) to 6 (DEINIT) after None.
 */
namespace Quavilor.ValnoRia.Notification.Data
{
	public enum MirroringCommandType
	{
		None = 0,
		INIT,
		INIT_CONNECT,
		INIT_OPEN,
		START,
		STOP,
		DEINIT
	}
}
