/*
 * Describes how to reach a discovered device: its id, display name, remote address, connection
 * kind and two port numbers. It is a data contract so it can be serialized. DeviceInformation is
 * excluded from serialization, so it is null on a deserialized copy, and the constructor does not
 * run during deserialization.
 */
using System.Runtime.Serialization;
using Windows.Devices.Enumeration;

namespace Quavilor.ValnoRia.Connection
{
    [DataContract]
    public class ConnectionInformation
    {
        [DataMember]
        public string DeviceId { get; set; }
        [DataMember]
        public string DeviceName { get; set; }
        [DataMember]
        public string RemoteAddress { get; set; }
        [DataMember]
        public ConnectionKind ConnectionKind { get; set; }
        [DataMember]
        public int PortNumber { get; set; }
        [DataMember]
        public int NotificationPortNumber { get; set; }

        [IgnoreDataMember]
        public DeviceInformation DeviceInformation { get; set; }

        public ConnectionInformation(string deviceId, string deviceName, string remoteAddress, ConnectionKind connectionKind, int portNumber, int notificationPortNumber, DeviceInformation deviceInformation = null)
        {
            DeviceId = deviceId;
            DeviceName = deviceName;
            RemoteAddress = remoteAddress;
            ConnectionKind = connectionKind;
            DeviceInformation = deviceInformation;
            PortNumber = portNumber;
            NotificationPortNumber = notificationPortNumber;
        }
    }
}
