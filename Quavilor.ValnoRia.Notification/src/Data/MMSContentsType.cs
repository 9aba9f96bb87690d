namespace Quavilor.ValnoRia.Notification.Data
{
	/// <summary>
	/// 수신된 MMS 콘텐츠 타입
	/// </summary>
	public enum MMSContentsType
	{
		/// <summary>
		/// Implicit numbering: Image is 1, Others is 8; append only.
		/// </summary>
		None = 0,
		Image,
		Video,
		Audio,
		Contact,
		Calendar,
		Map,
		Text,
		Others
	}
}
