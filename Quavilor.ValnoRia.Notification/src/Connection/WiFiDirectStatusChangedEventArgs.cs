/*
 * Wi-Fi Direct connection states, plus event args that carry one state. Both are data contracts
 * and serialize by member name.
 */
using System.Runtime.Serialization;

namespace Quavilor.ValnoRia.Notification.Connection
{
    [DataContract]
    public enum WiFiDirectStatus
    {
        /// <summary>
        /// None is the default value 0.
        /// </summary>
        [EnumMember]
        None,
        [EnumMember]
        DiscoverStarted,
        [EnumMember]
        Connected,
        [EnumMember]
        ConnectionFailed,
        [EnumMember]
        ConnectionClosed,
    }

    [DataContract]
    public class WiFiDirectStatusChangedEventArgs
    {
        [DataMember]
        public WiFiDirectStatus Status { get; set; }

        public WiFiDirectStatusChangedEventArgs(WiFiDirectStatus status)
        {
            this.Status = status;
        }
    }
}
