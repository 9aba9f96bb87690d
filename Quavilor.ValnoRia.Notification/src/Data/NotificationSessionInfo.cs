/*
 * Builds a serializable snapshot of one notification session. The snapshot holds the device MAC
 * and connection state from the session model, the hotspot status and failure reason from
 * HotspotControlManager, and the HDMI state from MirroringManager. The values are read once at
 * call time, so the snapshot does not track later changes.
 */
using System.Runtime.Serialization;
using Quavilor.ValnoRia.Notification.Managers;

namespace Quavilor.ValnoRia.Notification.Data
{
    [DataContract]
    public class NotificationSessionInfo
    {
        [DataMember]
        public string Mac { get; set; }

        [DataMember]
        public bool IsConnected { get; set; }

        [DataMember]
        public NotificationSessionInfoDetails Details { get; set; }

        /// <summary>
        /// Both model and model.Connection must be non-null. The parameterless
        /// NotificationSessionModel constructor leaves Connection null, and calling this with such
        /// a model throws.
        /// </summary>
        public static NotificationSessionInfo GetNotificationSessionInfo(NotificationSessionModel model)
        {
            var info = new NotificationSessionInfo();
            info.Mac = model.Mac;
            info.IsConnected = model.Connection.IsConnected;
            info.Details = new NotificationSessionInfoDetails();

            info.Details.HotspotInfo = new NotificationSessionHotspotInfo();
            // Both hotspot values are cast from their enum types to int so the data contract
            // carries plain numbers.
            info.Details.HotspotInfo.HotspotStatus = (int)HotspotControlManager.Instance.HotspotStatus;
            info.Details.HotspotInfo.HotspotFailedReason = (int)HotspotControlManager.Instance.HotspotFailedReason;

            info.Details.MirroringInfo = new NotificationSessionMirroringInfo();
            info.Details.MirroringInfo.IsHdmiConnected = MirroringManager.Instance.IsHdmiConnected;

            return info;
        }
    }

    [DataContract]
    public class NotificationSessionInfoDetails
    {
        [DataMember]
        public NotificationSessionHotspotInfo HotspotInfo { get; set; }

        [DataMember]
        public NotificationSessionMirroringInfo MirroringInfo { get; set; }
    }

    [DataContract]
    public class NotificationSessionHotspotInfo
    {
        [DataMember]
        public int HotspotStatus { get; set; }

        [DataMember]
        public int HotspotFailedReason { get; set; }
    }

    [DataContract]
    public class NotificationSessionMirroringInfo
    {
        [DataMember]
        public bool IsHdmiConnected { get; set; }
    }
}
