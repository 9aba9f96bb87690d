/*
 * Holds a success flag, a share id, a send flag and a remaining count; DataContract serializers
 * map each one to its DataMember name, so renaming a property leaves the wire format unchanged.
 */
using System.Runtime.Serialization;

namespace Quavilor.ValnoRia.Notification.DataContracts
{
    [DataContract]
    public class TransferCompletedDataContract
    {
        [DataMember(Name = "isSuccess")]
        public bool IsSuccess { get; set; }

        [DataMember(Name = "share_id")]
        public string ShareId { get; set; }

        [DataMember(Name = "isSend")]
        public bool IsSend { get; set; }

        [DataMember(Name = "remainCnt")]
        public int RemainCount { get; set; }
    }
}
