/*
 * Carries hotspot details under upper-case keys. Every value is a string, including the support
 * and status fields.
 */
using System.Runtime.Serialization;

namespace Quavilor.ValnoRia.Notification.DataContracts
{
    [DataContract]
    public class HotspotDataContract
    {
        /// <summary>
        /// This RESULT key belongs to the hotspot section and is separate from the message
        /// envelope's own RESULT.
        /// </summary>
        [DataMember(Name = "RESULT")]
        public string Result { get; set; }

        [DataMember(Name = "HOTSPOT_SUPPORT")]
        public string HotspotSupport { get; set; }

        [DataMember(Name = "HOTSPOT_STATUS")]
        public string HotspotStatus { get; set; }

        [DataMember(Name = "HOTSPOT_SSID")]
        public string HotSpotSSID { get; set; }

        [DataMember(Name = "HOTSPOT_PW")]
        public string HotSpotPassword { get; set; }

        [DataMember(Name = "HOTSPOT_MAC_ADDR")]
        public string HotSpotMacAddr { get; set; }
    }
}
