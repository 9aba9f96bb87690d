/*
 * Identifies a remote device by MAC address and device ID.
 */
using System.Runtime.Serialization;

namespace Quavilor.ValnoRia.Notification.DataContracts
{
    [DataContract]
    public class RemoteDeviceDataContract
    {
        [DataMember(Name = "MACAddress")]
        public string MacAddress { get; set; }

        [DataMember(Name = "deviceID")]
        public string DeviceId { get; set; }
    }
}
