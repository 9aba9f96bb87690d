/*
 * Builds the serializable payload for replying to a phone notification from one of three sources.
 * It can come from toast activation arguments plus user input, from a stored NotificationData, or
 * from a received NotificationDataContract. Each source maps onto the same seven fields. The two
 * record-based factories return an empty message with every property null when given null instead
 * of throwing. ToJson and FromJson convert the message to and from JSON through
 * JsonDataSerializer.
 */
using Quavilor.Collections.Generic;
using Quavilor.Data.Json;
using Quavilor.Foundation.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Windows.Foundation.Collections;

namespace Quavilor.ValnoRia.Notification.Data
{
    [DataContract]
    public class NotificationReplyMessage
    {
        /// <summary>
        /// The key looked up in the user-input ValueSet to get the typed reply text.
        /// </summary>
        private static readonly string REPLY_KEY_NAME = "reply";

        [DataMember]
        public string PackageName { get; private set; }
        [DataMember]
        public string Key { get; private set; }
        [DataMember]
        public string Content { get; private set; }
        [DataMember]
        public string PhoneNumber { get; private set; }
        [DataMember]
        public string MsgId { get; private set; }
        [DataMember]
        public string Group { get; private set; }
        [DataMember]
        public string Tag { get; private set; }

        public static NotificationReplyMessage CreateFromArgumentsAndUserInput
            (Dictionary<string, string> arguments, ValueSet userInput) =>
            new NotificationReplyMessage(arguments, userInput);

        public static NotificationReplyMessage CreateFromNotificationData(NotificationData notificationData) =>
            notificationData == null ?
            new NotificationReplyMessage() :
            new NotificationReplyMessage(notificationData);

        public static NotificationReplyMessage CreateFromNotificationDataContract(DataContracts.NotificationDataContract notificationDataContract) =>
            notificationDataContract == null ?
            new NotificationReplyMessage() :
            new NotificationReplyMessage(notificationDataContract);


        private NotificationReplyMessage()
        { }

        /// <summary>
        /// Every field except Content comes from the arguments dictionary. If arguments is null,
        /// the ?. operator leaves those fields null rather than empty. Content is read from
        /// userInput independently, so a reply text can exist without any routing fields.
        /// </summary>
        private NotificationReplyMessage(Dictionary<string, string> arguments, ValueSet userInput)
        {
            PackageName = arguments?.GetStringValueOrEmptyFromStringKey("PackageName");
            Key = arguments?.GetStringValueOrEmptyFromStringKey("Key");
            Content = ValueSetConverter.GetStringOrDefault(userInput, REPLY_KEY_NAME);
            PhoneNumber = arguments?.GetStringValueOrEmptyFromStringKey("PhoneNumber");
            MsgId = arguments?.GetStringValueOrEmptyFromStringKey("MsgId");
            Group = arguments?.GetStringValueOrEmptyFromStringKey("Group");
            Tag = arguments?.GetStringValueOrEmptyFromStringKey("Tag");
        }

        /// <summary>
        /// Content here is the stored notification body, not a reply typed by the user.
        /// </summary>
        private NotificationReplyMessage(NotificationData notificationData)
        {
            PackageName = notificationData.PackageName;
            Key = notificationData.Key;
            Content = notificationData.Content;
            PhoneNumber = notificationData.PhoneNumber;
            MsgId = notificationData.MsgId;
            Group = notificationData.Group;
            Tag = notificationData.Tag;
        }

        private NotificationReplyMessage(DataContracts.NotificationDataContract notificationDataContract)
        {
            PackageName = notificationDataContract.PackageName;
            Key = notificationDataContract.Key;
            // The contract names its body Text. CommonNotificationParsingElement maps the same
            // field to NotificationData.Content.
            Content = notificationDataContract.Text;
            PhoneNumber = notificationDataContract.PhoneNumber;
            MsgId = notificationDataContract.MsgId;
            Group = notificationDataContract.Group;
            Tag = notificationDataContract.Tag;
        }

        public static NotificationReplyMessage FromJson(string json) =>
            JsonDataSerializer.Deserialize<NotificationReplyMessage>(json);

        public string ToJson() =>
            JsonDataSerializer.Serialize<NotificationReplyMessage>(this);
    }
}
