/*
 * Holds the authentication configuration that travels in a message body's authConfigInfoData
 * section: the device and gear MAC addresses plus availability flags.
 */
using System.Runtime.Serialization;

namespace Quavilor.ValnoRia.Notification.DataContracts
{
    [DataContract]
    public class AuthConfigInfoDataContract
    {
        /// <summary>
        /// The serialized key keeps the upper-case MACAddress spelling while the property is
        /// MacAddress; the key, not the property name, must match what the other side sends.
        /// </summary>
        [DataMember(Name = "MACAddress")]
        public string MacAddress { get; set; }

        [DataMember(Name = "isGearAvailable")]
        public bool IsGearAvailable { get; set; }

        [DataMember(Name = "GearMACAddress")]
        public string GearMACAddress { get; set; }

        [DataMember(Name = "isBioAuthAvailable")]
        public bool IsBioAuthAvailable { get; set; }

        [DataMember(Name = "isDynamicLockAvailable")]
        public bool IsDynamicLockAvailable { get; set; }

        [DataMember(Name = "isGearPopupNeed")]
        public bool IsGearPopupNeed { get; set; }
    }
}
