/*
 * Data contract describing the outcome of one automated test run: status, timings, retry count,
 * successful file count and total size.
 */
using System.Runtime.Serialization;

namespace Quavilor.ValnoRia.Notification.Test
{
    [DataContract]
    public sealed class ValnoRiaTestResult
    {
        public ValnoRiaTestResult()
        {
        }

        /// <summary>
        /// The Name override makes the serialized key "Id" while the property stays ID. Every other
        /// member keeps its own name.
        /// </summary>
        [DataMember(Name = "Id")]
        public string ID { get; set; }
        [DataMember]
        public string Command { get; set; }
        [DataMember]
        public string Status { get; set; }
        [DataMember]
        public string Description { get; set; }
        [DataMember]
        public double ConnectionTime { get; set; }
        [DataMember]
        public double TransferTime { get; set; }
        [DataMember]
        public long RetryCount { get; set; }
        [DataMember]
        public int SuccessFileCount { get; set; }
        [DataMember]
        public ulong TotalSize { get; set; }
    }
}
