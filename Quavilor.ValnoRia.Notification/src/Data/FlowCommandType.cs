/*
 * Lists the control commands a flow can carry. None is 0 and every other member is numbered
 * implicitly by its position.
 */
namespace Quavilor.ValnoRia.Notification.Data
{
	/// <summary>
	/// On / Off 등 제어 명령
	/// </summary>
	public enum FlowCommandType
	{
		None = 0,
		/// <summary>
		/// Members after None take 1, 2, 3 and so on in declaration order, so inserting or
		/// reordering an entry shifts every later value.
		/// </summary>
		RecvHandshakeCommand,
		RecvHotspotControlCommand,
		RecvHotspotInfoCommand,
		RecvAlarmCommand,
		RecvCallCommand,
		RecvDeviceNotificationEventCommand,
		/// <summary>
		/// RemoveNotification is the only member without the Recv prefix, and it takes value 7 from
		/// its position.
		/// </summary>
		RemoveNotification,
		RecvReplyCommand,
		RecvReplyFailedCommand,
		RecvTransferTestWiFiControlCommand,
		RecvTransferPhoneToPCTestCommand,
		RecvRemoveNotificationCommand,
		RecvSessionExpiredCommand,
		RecvDeleteEnrollmentCommand,
		RecvWidiStartMemberCommand,
		RecvWidiStartOwnerCommand,
		RecvWidiStopMemberCommand,
		RecvWidiStopOwnerCommand,
		RecvWidiStatusChangedCommand,
		RecvMirroringControlCommand,
		RecvAuthConfigInfoCommand,
		RecvDynamicLockCommand,
		RecvShareStartCommand,
		RecvShareStopCommand,
		RecvSocketServerOpenedCommand,
		RecvSocketTransferStartCommand,
		RecvSocketTransferCompletedCommand,
		RecvHdmiInfoCommand,
		RecvClipdataSyncCommand,
		RecvDragStartCommand,
		RecvSMPInfoCommand,
		RecvRegisterNotificationAlarmCommand
	}
}
