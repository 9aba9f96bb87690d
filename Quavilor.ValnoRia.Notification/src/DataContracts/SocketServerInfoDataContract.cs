/*
 * Describes a socket server endpoint: a type string, an address and a port number.
 */
using System.Runtime.Serialization;

namespace Quavilor.ValnoRia.Notification.DataContracts
{
    [DataContract]
    public class SocketServerInfoDataContract
    {
        [DataMember(Name = "type")]
        public string Type { get; set; }

        [DataMember(Name = "address")]
        public string Address { get; set; }

        [DataMember(Name = "port")]
        public int Port { get; set; }
    }
}
