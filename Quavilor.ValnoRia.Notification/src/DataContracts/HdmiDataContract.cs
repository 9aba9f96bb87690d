/*
 * Reports whether an HDMI connection is present.
 */
using System.Runtime.Serialization;

namespace Quavilor.ValnoRia.Notification.DataContracts
{
    [DataContract]
    public class HdmiDataContract
    {
        [DataMember(Name = "isConnected")]
        public bool IsConnected { get; set; }
    }
}
