using System.Runtime.Serialization;

namespace Quavilor.ValnoRia.Notification.DataContracts
{
	/// <summary>
	/// Data contract may use to casting the message for WiDi status.
	/// </summary>
	[DataContract]
	public class WiDiStatusDataContract
	{
		/// <summary>
		/// The status arrives as free text, so no enum check is applied when it is deserialized.
		/// </summary>
		[DataMember(Name = "status")]
		public string Status { get; set; }

		[DataMember(Name = "groupName")]
		public string GroupName { get; set; }
	}
}
