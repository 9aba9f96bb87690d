/*
 * Transport kinds a connection can use, serialized by member name under data contracts.
 */
using System.Runtime.Serialization;

namespace Quavilor.ValnoRia.Connection
{
    [DataContract]
    public enum ConnectionKind
    {
        [EnumMember]
        Bluetooth,
        [EnumMember]
        Dnssd,
        [EnumMember]
        Udp,
        [EnumMember]
        Usb
    }
}
