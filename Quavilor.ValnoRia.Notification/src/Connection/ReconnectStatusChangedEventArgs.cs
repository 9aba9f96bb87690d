using System;
using System.Runtime.Serialization;

namespace Quavilor.ValnoRia.Notification.Connection
{
    /// <summary>
    /// A ReconnectStatusChangedEventArgs for ReconnectStatus.
    /// </summary>
    [DataContract]
    public class ReconnectStatusChangedEventArgs
    {
        /// <summary>
        /// Status : ReconnectStatus
        /// </summary>
        [DataMember]
        public ReconnectStatus Status { get; set; }

        /// <summary>
        /// A constructor for ReconnectStatus.
        /// </summary>
        /// <param name="status">Type is ReconnectStatus</param>
        public ReconnectStatusChangedEventArgs(ReconnectStatus status)
        {
            // Only the data contract members are written or read on serialization;
            // DataContractSerializer does not run this constructor when deserializing, so Status
            // comes from the data.
            Status = status;
        }
    }
}
