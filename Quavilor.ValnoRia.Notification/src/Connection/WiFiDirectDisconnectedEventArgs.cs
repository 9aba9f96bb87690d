/*
 * Carries the reason a Wi-Fi Direct link was dropped, as a data-contract enum plus event args that
 * wrap one reason. The reasons cover setup failures, session stops, commands and status changes
 * from the phone, and the end of file share or clipboard use.
 */
using System.Runtime.Serialization;

namespace Quavilor.ValnoRia.Notification.Connection
{
    [DataContract]
    public enum WiFiDirectDisconnectReason
    {
        /// <summary>
        /// Unknown is the first member, so it is the default value 0, and it is distinct from None.
        /// </summary>
        [EnumMember]
        Unknown,
        [EnumMember]
        None,
        [EnumMember]
        InitializationFailed,
        [EnumMember]
        PairingFailed,
        [EnumMember]
        ConnectionFailed,
        [EnumMember]
        NotificationSessionDisconnected,
        [EnumMember]
        DeviceWatcherEnumerationCompleted,
        [EnumMember]
        NotificationSessionStopped,
        [EnumMember]
        WidiStopOwnerCommandReceived,
        [EnumMember]
        ConnectionStatusChanged,
        [EnumMember]
        FileShareFinished,
        [EnumMember]
        ClipboardFinished,
        [EnumMember]
        BluetoothDisconnected,
        [EnumMember]
        WiFiDirectStatusChangedFromPhone,
        [EnumMember]
        SocketConnectionFailed,
        [EnumMember]
        FailedTurnOnWiFiFromPhone,
        [EnumMember]
        ReceivedShareStopFromMobile,
    }

    /// <summary>
    /// Event payload holding only the reason; Reason is its only data member.
    /// </summary>
    [DataContract]
    public class WiFiDirectDisconnectedEventArgs
    {
        [DataMember]
        public WiFiDirectDisconnectReason Reason { get; set; }

        public WiFiDirectDisconnectedEventArgs(WiFiDirectDisconnectReason reason)
        {
            this.Reason = reason;
        }
    }
}
