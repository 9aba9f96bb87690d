/*
 * Holds a share id, a 64-bit offset and a remaining count, serialized as "share_id", "offset" and
 * "remainCnt".
 */
using System.Runtime.Serialization;

namespace Quavilor.ValnoRia.Notification.DataContracts
{
    [DataContract]
    public class TransferStartDataContract
    {
        [DataMember(Name = "share_id")]
        public string ShareId { get; set; }

        [DataMember(Name = "offset")]
        public long Offset { get; set; }

        [DataMember(Name = "remainCnt")]
        public int RemainCount { get; set; }
    }
}
