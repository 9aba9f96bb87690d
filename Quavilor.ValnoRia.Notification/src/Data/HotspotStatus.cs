namespace Quavilor.ValnoRia.Notification.Data
{
	/// <summary>
	/// 핫스팟 연결 상태
	/// </summary>
	public enum HotspotStatus
	{
		/// <summary>
		/// Unknown is -1, distinct from the default 0 of None.
		/// </summary>
		Unknown = -1,
		None = 0,
		Disconnected = 1,
		Starting = 2,
		Connected = 3,
		Stopping = 4,
		Disabled = 5,
		Unsupported = 6
	}
}
