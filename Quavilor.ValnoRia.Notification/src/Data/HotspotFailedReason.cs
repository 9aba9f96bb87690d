namespace Quavilor.ValnoRia.Notification.Data
{
	/// <summary>
	/// 핫스팟 연결 실패 사유
	/// </summary>
	public enum HotspotFailedReason
	{
		/// <summary>
		/// None is 0, so an unset reason reads as no failure.
		/// </summary>
		None,
		DisabledByPhone,
		ConnectionFailed,
		FileShareDuplicated,
		FailedTurnOnHotspotFromPhone
	}
}
