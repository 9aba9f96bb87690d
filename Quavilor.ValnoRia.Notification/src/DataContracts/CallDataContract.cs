using System.Runtime.Serialization;

namespace Quavilor.ValnoRia.Notification.DataContracts
{
    [DataContract]
    public class CallDataContract
    {
        //true : video call
        //false : voice call
        [DataMember(Name = "bVideoCallFlag")]
        public bool IsVideoCall { get; set; }

        [DataMember(Name = "sName")]
        public string Name { get; set; }

        [DataMember(Name = "sNumber")]
        public string Number { get; set; }

        //IDLE, ACCEPT, REJECT, CONNECTING, CONNECTED,  RINGING, ACTIVE, HOLD, DIALING, INACTIVE, DISCONNECTING, DISCONNECTED
        [DataMember(Name = "sCallState")]
        public string CallState { get; set; }

        [DataMember(Name = "sNumberType")]
        public string NumberType { get; set; }

        /// <summary>
        /// The icon arrives as a base64 string.
        /// </summary>
        [DataMember(Name = "sUserIcon")]
        public string UserIconBase64 { get; set; }
    }
}
