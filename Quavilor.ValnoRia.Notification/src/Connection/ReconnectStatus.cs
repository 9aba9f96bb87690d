/*
 * Reconnect progress states, serialized by member name through the data contract attributes.
 */
using System.Runtime;
using System.Runtime.Serialization;

namespace Quavilor.ValnoRia.Notification.Connection
{
    [DataContract]
    public enum ReconnectStatus
    {
        [EnumMember]
        None,

        [EnumMember]
        Started,

        [EnumMember]
        Failed,
    }
}
