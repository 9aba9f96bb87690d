/*
 * UDP request kinds with fixed numeric values, serialized by member name under data contracts.
 */
using System.Runtime.Serialization;

namespace Quavilor.ValnoRia.Connection.Udp
{
    [DataContract]
    public enum UdpRequestType
    {
        [EnumMember]
        Start = 0,
        [EnumMember]
        Stop = 1,
        [EnumMember]
        Receive = 2
    }
}
