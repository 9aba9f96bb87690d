/*
 * Holds one notification as exchanged in the notificationData section: identity keys, app and
 * sender details, text, images stored as strings with matching hash codes, flags, and for MMS
 * messages a list of content parts.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Quavilor.ValnoRia.Notification.DataContracts
{
    [DataContract]
    public class NotificationDataContract
    {
        /// <summary>
        /// Type is an integer code whose meaning is defined by the sender.
        /// </summary>
        [DataMember(Name = "type")]
        public int Type { get; set; }

        /// <summary>
        /// FlowKey and Key are serialized separately, so both must be set for the receiver to see
        /// both.
        /// </summary>
        [DataMember(Name = "flowKey")]
        public string FlowKey { get; set; }

        [DataMember(Name = "key")]
        public string Key { get; set; }

        [DataMember(Name = "packageName")]
        public string PackageName { get; set; }

        [DataMember(Name = "applicationName")]
        public string ApplicationName { get; set; }

        [DataMember(Name = "title")]
        public string Title { get; set; }

        [DataMember(Name = "sender")]
        public string Sender { get; set; }

        [DataMember(Name = "text")]
        public string Text { get; set; }

        [DataMember(Name = "phoneNumber")]
        public string PhoneNumber { get; set; }

        /// <summary>
        /// Ticks is a 64-bit count kept as sent and not converted here.
        /// </summary>
        [DataMember(Name = "ticks")]
        public long Ticks { get; set; }

        [DataMember(Name = "count")]
        public int Count { get; set; }

        [DataMember(Name = "isReplyEnable")]
        public bool IsReplyEnable { get; set; }

        [DataMember(Name = "isChat")]
        public bool IsChat { get; set; }

        [DataMember(Name = "isReceived")]
        public bool IsReceived { get; set; }

        /// <summary>
        /// The color travels as a single int.
        /// </summary>
        [DataMember(Name = "notificationColor")]
        public int NotificationColor { get; set; }

        /// <summary>
        /// Icon and the other image fields below are carried as strings inside the message.
        /// </summary>
        [DataMember(Name = "icon")]
        public string Icon { get; set; }

        [DataMember(Name = "attachImage")]
        public string AttachImage { get; set; }

        [DataMember(Name = "largeIcon")]
        public string LargeIcon { get; set; }

        [DataMember(Name = "smallIcon")]
        public string SmallIcon { get; set; }

        [DataMember(Name = "wearableExtenderBackground")]
        public string WearableExtenderBackground { get; set; }

        [DataMember(Name = "msgId")]
        public string MsgId { get; set; }

        [DataMember(Name = "group")]
        public string Group { get; set; }

        [DataMember(Name = "tag")]
        public string Tag { get; set; }

        [DataMember(Name = "isReplyFailed")]
        public bool IsReplyFailed { get; set; }

        /// <summary>
        /// The hash codes are ints serialized separately from the images they sit beside, so an
        /// image string and its hash can arrive independently.
        /// </summary>
        [DataMember(Name = "iconHashCode")]
        public int IconHashCode { get; set; }

        [DataMember(Name = "attachImageHashCode")]
        public int AttachImageHashCode { get; set; }

        [DataMember(Name = "largeIconHashCode")]
        public int LargeIconHashCode { get; set; }

        [DataMember(Name = "smallIconHashCode")]
        public int SmallIconHashCode { get; set; }

        [DataMember(Name = "wearableExtenderBackgroundHashCode")]
        public int WearableExtenderBackgroundHashCode { get; set; }

        /// <summary>
        /// IsMMS is a separate flag, and MMSContents is read on its own, so a receiver may see one
        /// set without the other.
        /// </summary>
        [DataMember(Name = "isMMS")]
        public bool IsMMS { get; set; }

        /// <summary>
        /// Each entry is the input type that MMSParserFactory.Create takes, together with a ticks
        /// value.
        /// </summary>
        [DataMember(Name = "MMSContentsData")]
        public List<MMSContentsDataContract> MMSContents { get; set; }

        /// <summary>
        /// This flag and the sound, vibrate and alarm flags below all default to false when not
        /// set.
        /// </summary>
        [DataMember(Name = "isSuccessGettingMessage")]
        public bool IsSuccessGettingMessage { get; set; }

        [DataMember(Name = "hasSound")]
        public bool HasSound { get; set; }

        [DataMember(Name = "hasVibrate")]
        public bool HasVibrate { get; set; }

        [DataMember(Name = "isAlarmOff")]
        public bool IsAlarmOff { get; set; }
    }
}
