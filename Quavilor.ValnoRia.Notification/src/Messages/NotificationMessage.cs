/*
 * Packages one notification for another process: the NotificationData is held as an XML string
 * next to routing fields such as type, group and tag. A sender either keeps the builder's
 * MobileHotspot defaults or calls SetNotificationData, which copies the routing fields, maps the
 * notification category to a message type and serializes the data to XML. A receiver rebuilds the
 * builder from a ValueSet through SetValues. Build copies the builder's current values into a new
 * NotificationMessage each time it is called, and GetNotificationData turns the XML back into a
 * NotificationData object.
 */
using Quavilor.Foundation.Collections;
using Quavilor.Foundation.Diagnostics;
using Quavilor.ValnoRia.Notification.Data;

using System.Xml.Serialization;

namespace Quavilor.ValnoRia.Notification.Messages
{
    using System.IO;
    using Data;
    using Windows.Foundation.Collections;
    using Windows.UI.Notifications;

    /// <summary>
    /// Carries one mirrored phone notification, or a hotspot message by default, between processes,
    /// with the notification itself kept as XML text.
    /// </summary>
    public class NotificationMessage : IInterProcessMessage
    {
        public string NotiType { get; private set; }
        /// <summary>
        /// Empty by default; GetNotificationData treats both an empty string and null as no
        /// attached data.
        /// </summary>
        public string NotiDataXmlString { get; private set; }
        public string Group { get; private set; }
        public string Tag { get; private set; }
        public string PhoneName { get; private set; }
        /// <summary>
        /// Holds the text form of NotificationData.Ticks when it is set from data, and is empty
        /// otherwise; it is never parsed here.
        /// </summary>
        public string Ticks { get; private set; }
        public bool IsWarning { get; private set; }
        public bool IsGhostToast { get; private set; }
        public bool IsSilentToast { get; private set; }
        public bool IsSuccessGettingMessage { get; private set; }

        /// <summary>
        /// The constructor copies the builder's values, so setter calls made after Build do not
        /// change a message already built. This differs from FileMessage, whose builder returns one
        /// shared instance.
        /// </summary>
        private NotificationMessage(NotificationMessageBuilder builder)
        {
            this.NotiType = builder.NotiType;
            this.NotiDataXmlString = builder.NotiDataXmlString;
            this.Group = builder.Group;
            this.Tag = builder.Tag;
            this.PhoneName = builder.PhoneName;
            this.Ticks = builder.Ticks;
            this.IsWarning = builder.IsWarning;
            this.IsGhostToast = builder.IsGhostToast;
            this.IsSilentToast = builder.IsSilentToast;
            this.IsSuccessGettingMessage = builder.IsSuccessGettingMessage;
        }

        /// <summary>
        /// Returns null when no XML was attached; malformed XML makes Deserialize throw to the
        /// caller.
        /// </summary>
        public NotificationData GetNotificationData()
        {
            if(string.IsNullOrEmpty(this.NotiDataXmlString))
            {
                return null;
            }
            
            // This reads with XmlSerializer, while SetNotificationDataXml writes with
            // XmlDataSerializer. XML from either source, including text received in a ValueSet,
            // must match the shape that XmlSerializer expects for NotificationData.
            XmlSerializer serializer = new XmlSerializer(typeof(NotificationData));

            NotificationData notificationData = null;

            // The using block disposes the reader once Deserialize returns or throws.
            using (TextReader reader = new StringReader(this.NotiDataXmlString))
            {
                notificationData  = (NotificationData)serializer.Deserialize(reader);
            }

            return notificationData;
        }

        /// <summary>
        /// Group and Tag come from the NotificationData given to the builder, or hold the
        /// MobileHotspot name for a default builder.
        /// </summary>
        public string GetGroup()
        {
            return Group;
        }

        public string GetTag()
        {
            return Tag;
        }

        /// <summary>
        /// Defaults describe a MobileHotspot message until SetNotificationData or a ValueSet
        /// replaces them.
        /// </summary>
        public sealed class NotificationMessageBuilder : InterProcessMessageBuilder<NotificationMessage>
        {
            public string NotiType { get; private set; }
            /// <summary>
            /// Auto-property initializers run before the base constructor, so these defaults are
            /// already set when the ValueSet constructor calls SetValues. NotiType, Group and Tag
            /// have no initializer and stay null on that path until SetValues assigns them.
            /// </summary>
            public string NotiDataXmlString { get; private set; } = string.Empty;
            public string Group { get; private set; }
            public string Tag { get; private set; }
            public string PhoneName { get; private set; } = string.Empty;
            public string Ticks { get; private set; } = string.Empty;
            public bool IsWarning { get; private set; } = false;
            public bool IsGhostToast { get; private set; } = false;
            public bool IsSilentToast { get; private set; } = false;

            /// <summary>
            /// Defaults to true so messages that never report a fetch result count as successful.
            /// </summary>
            public bool IsSuccessGettingMessage { get; private set; } = true;

            public NotificationMessageBuilder()
            {
                // Only this constructor gives NotiType, Group and Tag the MobileHotspot name; the
                // ValueSet constructor relies on the received values instead.
                this.NotiType = InterProcessMessageDetailType.MobileHotspot.ToString();
                this.Group = InterProcessMessageDetailType.MobileHotspot.ToString();
                this.Tag = InterProcessMessageDetailType.MobileHotspot.ToString();
            }

            public NotificationMessageBuilder(ValueSet valueSet)
                : base(valueSet)
            {
            }

            #region Build

            public override NotificationMessage Build()
            {
                return new NotificationMessage(this);
            }

            #endregion Build

            #region Setter

            /// <summary>
            /// If a key is missing or of the wrong type, the exception stops this method and the
            /// base constructor logs it, leaving the remaining fields at their defaults.
            /// </summary>
            protected override void SetValues(ValueSet valueSet)
            {
                // NotiType is taken as sent and is not recomputed from the category stored inside
                // NotiDataXmlString.
                this.NotiType = ValueSetConverter.GetData<string>(valueSet, () => this.NotiType) as string;
                this.NotiDataXmlString = ValueSetConverter.GetData<string>(valueSet, () => this.NotiDataXmlString) as string;
                this.Group = ValueSetConverter.GetData<string>(valueSet, () => this.Group) as string;
                this.Tag = ValueSetConverter.GetData<string>(valueSet, () => this.Tag) as string;
                this.PhoneName = ValueSetConverter.GetData<string>(valueSet, () => this.PhoneName) as string;
                this.Ticks = ValueSetConverter.GetData<string>(valueSet, () => this.Ticks) as string;
                this.IsWarning = (bool)ValueSetConverter.GetData<bool>(valueSet, () => this.IsWarning);
                this.IsGhostToast = (bool)ValueSetConverter.GetData<bool>(valueSet, () => this.IsGhostToast);
                this.IsSilentToast = (bool)ValueSetConverter.GetData<bool>(valueSet, () => this.IsSilentToast);
                this.IsSuccessGettingMessage = (bool)ValueSetConverter.GetData<bool>(valueSet, () => this.IsSuccessGettingMessage);
            }

            public NotificationMessageBuilder SetPhoneName(string phoneName)
            {
                this.PhoneName = phoneName;
                return this;
            }

            public NotificationMessageBuilder SetIsWarning(bool isWarning)
            {
                this.IsWarning = isWarning;
                return this;
            }

            public NotificationMessageBuilder SetIsGhostToast(bool isGhostToast)
            {
                this.IsGhostToast = isGhostToast;
                return this;
            }

            public NotificationMessageBuilder SetIsSilentToast(bool isSilentToast)
            {
                this.IsSilentToast = isSilentToast;
                return this;
            }

            public NotificationMessageBuilder SetIsSuccessGettingMessage(bool isSuccessGettingMessage)
            {
                this.IsSuccessGettingMessage = isSuccessGettingMessage;
                return this;
            }

            public NotificationMessageBuilder SetNotificationData(NotificationData data)
            {
                LogManager.Instance.Write("(+)");

                // A null data leaves every earlier value, including the MobileHotspot type, in
                // place.
                if (data == null)
                {
                    LogManager.Instance.Write("NotificationData is null");
                    return this;
                }

                // Group, Tag, Ticks and the flags are copied before the type and the XML are set.
                // PhoneName and IsWarning are not taken from the data and keep whatever their own
                // setters stored.
                this.Group = data.Group;
                this.Tag = data.Tag;
                // Ticks is stored as text, so the message carries it as a string rather than a
                // number.
                this.Ticks = data.Ticks.ToString();
                this.IsGhostToast = data.IsGhostToast;
                // IsSilentToast is copied from a member spelled IsSlientToast on NotificationData.
                this.IsSilentToast = data.IsSlientToast;

                this.IsSuccessGettingMessage = data.IsSuccessGettingMessage;
                
                // Categories not listed in the switch keep the previous NotiType, which is
                // MobileHotspot for a new builder.
                GetNotifcationType(data);
                // Serialized last, from data exactly as passed in; no builder field such as
                // PhoneName or IsWarning is written into the XML.
                SetNotificationDataXml(data);

                return this;
            }
            
            private void GetNotifcationType(NotificationData data)
            {
                // Example: a MissedCall notification becomes GeneralNoti, IncomingCall and Alarm
                // map to their own types, and Removed becomes NotificationRemoved.
                switch (data.NotiCategory)
                {
                    case NotificationCategory.System:
                    case NotificationCategory.Message:
                    case NotificationCategory.General:
                    case NotificationCategory.MissedCall:
                        this.NotiType = InterProcessMessageDetailType.GeneralNoti.ToString();
                        break;
                    case NotificationCategory.Alarm:
                        this.NotiType = InterProcessMessageDetailType.Alarm.ToString();
                        break;
                    case NotificationCategory.IncomingCall:
                        this.NotiType = InterProcessMessageDetailType.IncomingCall.ToString();
                        break;
                    case NotificationCategory.Removed:
                        this.NotiType = InterProcessMessageDetailType.NotificationRemoved.ToString();
                        break;
                }
            }

            /// <summary>
            /// On a serialization failure the exception is logged and NotiDataXmlString keeps its
            /// old value, empty by default, so GetNotificationData then returns null.
            /// </summary>
            private void SetNotificationDataXml(NotificationData data)
            {
                // The MemoryStream grows as the serializer writes to it, so no size has to be
                // known in advance.
                using (MemoryStream stream = new MemoryStream())
                {
                    try
                    {
                        Quavilor.Data.Xml.XmlDataSerializer.Create(typeof(NotificationData)).Serialize(stream, data);
                        // The stream must be rewound after writing, otherwise ReadToEnd starts at
                        // the end and returns an empty string.
                        stream.Position = 0;

                        StreamReader reader = new StreamReader(stream);
                        // The assignment comes only after both the serialization and the read have
                        // succeeded, so a failure cannot store a partly written string.
                        this.NotiDataXmlString = reader.ReadToEnd();
                        reader.Dispose();
                    }
                    catch (System.Exception ex)
                    {
                        // Only the exception message is logged; the exception does not reach the
                        // caller, and SetNotificationData still returns the builder.
                        LogManager.Instance.Write(ex.Message);
                    }
                }
            }

            #endregion Setter
        }
    }
}
