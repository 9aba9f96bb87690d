/*
 * Defines the body of a flow message as a set of optional sections, one per kind of payload.
 * Because every member sets EmitDefaultValue to false, null sections are left out when serialized,
 * so a body normally carries only the section or sections its command needs. A receiver reads
 * whichever section matches the command and must treat the others as null.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Quavilor.ValnoRia.Notification.DataContracts
{
    [DataContract]
    public class FlowMessageBody
    {
        // CALL_ON message's callData
        [DataMember(Name = "callData", EmitDefaultValue = false)]
        public CallDataContract Call { get; set; }

        // ALARM_ON message's alarmData
        [DataMember(Name = "alarmData", EmitDefaultValue = false)]
        public AlarmDataContract Alarm { get; set; }

        // FILE shareContent's transferInfoData
        [DataMember(Name = "transferInfoData", EmitDefaultValue = false)]
        public TransferDataContract Transfer { get; set; }

        // FILE shareContent's transferCompletedData
        [DataMember(Name = "transferCompletedData", EmitDefaultValue = false)]
        public TransferCompletedDataContract TransferCompleted { get; set; }

        // HOTSPOT_INFO_SHARE's hotspotInfoData
        [DataMember(Name = "hotspotInfoData", EmitDefaultValue = false)]
        public HotspotDataContract Hotspot { get; set; }

        // NOTIFICATION_ON 메시지의 Notification 데이터 정보
        [DataMember(Name = "notificationData", EmitDefaultValue = false)]
        public NotificationDataContract Notification { get; set; }

        // NOTIFICATION_ON_FORBIDDEN's authConfigInfoData (SHARE)
        // SPP_RESPONSE_VALIDITY's authConfigInfoData (RESPONSE)
        [DataMember(Name = "authConfigInfoData", EmitDefaultValue = false)]
        public AuthConfigInfoDataContract AuthConfigInfo { get; set; }

        /// <summary>
        /// Screen-mirroring connection data: command type, host name, port, version and an optional
        /// IV.
        /// </summary>
        [DataMember(Name = "mirroringInfoData", EmitDefaultValue = false)]
        public MirroringInfoDataContract MirroringInfo { get; set; }
        
        /// <summary>
        /// A list of shared items, each either file or text content; when set, an empty list is
        /// still written, because only null is omitted.
        /// </summary>
        [DataMember(Name = "shareContentsDataList", EmitDefaultValue = false)]
        public List<ShareContentsDataContract> ShareContentsList { get; set; }

        // FILE shareContentsList's socketTransferCompletedData
        [DataMember(Name = "socketTransferCompletedData", EmitDefaultValue = false)]
        public TransferCompletedDataContract SocketTransferCompleted { get; set; }
        
        /// <summary>
        /// Start-of-transfer data for socket-based transfers, sent under a key separate from the
        /// completion data above.
        /// </summary>
        [DataMember(Name = "socketTransferStartData", EmitDefaultValue = false)]
        public TransferStartDataContract SocketTransferStart { get; set; }

        /// <summary>
        /// Wireless display status section.
        /// </summary>
        [DataMember(Name = "widiStatusInfoData", EmitDefaultValue = false)]
        public WiDiStatusDataContract WiDiStatus { get; set; }

        /// <summary>
        /// Carries only the HDMI connected flag.
        /// </summary>
        [DataMember(Name = "hdmiInfoData", EmitDefaultValue = false)]
        public HdmiDataContract Hdmi { get; set; }

        /// <summary>
        /// Clipboard payload. Its Type member says whether text, files or both are present, or
        /// whether this is a sync request.
        /// </summary>
        [DataMember(Name = "clipboardSyncData", EmitDefaultValue = false)]
        public ClipboardSyncDataContract Clipboard { get; set; }

        /// <summary>
        /// Files and a thumbnail for a drag that starts on the other side.
        /// </summary>
        [DataMember(Name = "dragStartData", EmitDefaultValue = false)]
        public DragStartDataContract DragStart { get; set; }

        /// <summary>
        /// Identifies the other device by MAC address and device ID.
        /// </summary>
        [DataMember(Name = "remoteDeviceData", EmitDefaultValue = false)]
        public RemoteDeviceDataContract RemoteDevice { get; set; }

        /// <summary>
        /// Socket server type, address and port, which the receiver uses to open a connection.
        /// </summary>
        [DataMember(Name = "socketServerInfoData", EmitDefaultValue = false)]
        public SocketServerInfoDataContract SocketServerInfo { get; set; }
    }
}
