/*
 * Message for a text transfer whose properties can be set only through its nested builder.
 * TextMessageBuilder either starts a fresh message, stamped with the current UTC ticks as ID and
 * TextTransfer as NotiType, or fills every property from a ValueSet in SetValues. The fluent
 * setters then overwrite single fields, and Build hands back the message. SetTransferInfo turns a
 * stored TextTransferInfo back into a message.
 */
using System;
using Windows.Foundation.Collections;
using Quavilor.Foundation.Collections;

namespace Quavilor.ValnoRia.Notification.Messages
{
    public class TextMessage : IInterProcessMessage
    {
        public string NotiType { get; private set; }
        public string Title { get; private set; }
        public string Body { get; private set; }
        public string Group { get; private set; }
        public string Tag { get; private set; }
        public long ID { get; private set; }
        public string UniqueId { get; private set; }
        public string IconPath { get; private set; }

        private TextMessage()
        {
        }

        public string GetGroup()
        {
            return Group;
        }

        public string GetTag()
        {
            return Tag;
        }

        public class TextMessageBuilder : InterProcessMessageBuilder<TextMessage>
        {
            /// <summary>
            /// Build returns this same instance every time, so setter calls made after Build also
            /// change messages already returned.
            /// </summary>
            private TextMessage textMessage = new TextMessage();

            public TextMessageBuilder()
            {
                // Two builders created close enough in time can read the same tick value and so
                // share an ID.
                textMessage.ID = DateTime.UtcNow.Ticks;
                textMessage.NotiType = InterProcessMessageDetailType.TextTransfer.ToString();
            }

            /// <summary>
            /// The field initializer above runs before the base constructor, so textMessage already
            /// exists if that base call reaches SetValues.
            /// </summary>
            public TextMessageBuilder(ValueSet valueSet) : base(valueSet)
            {
            }

            public override TextMessage Build()
            {
                return textMessage;
            }

            protected override void SetValues(ValueSet valueSet)
            {
                // Each lookup names its property through the lambda; as string turns a non-string
                // result into null instead of throwing.
                textMessage.NotiType = ValueSetConverter.GetData<string>(valueSet, () => textMessage.NotiType) as string;
                textMessage.Title = ValueSetConverter.GetData<string>(valueSet, () => textMessage.Title) as string;
                textMessage.Body = ValueSetConverter.GetData<string>(valueSet, () => textMessage.Body) as string;
                textMessage.IconPath = ValueSetConverter.GetData<string>(valueSet, () => textMessage.IconPath) as string;
                textMessage.Group = ValueSetConverter.GetData<string>(valueSet, () => textMessage.Group) as string;
                textMessage.Tag = ValueSetConverter.GetData<string>(valueSet, () => textMessage.Tag) as string;
                textMessage.ID = (long)ValueSetConverter.GetData<long>(valueSet, () => textMessage.ID);
                textMessage.UniqueId = ValueSetConverter.GetData<string>(valueSet, () => textMessage.UniqueId) as string;
            }

            public TextMessageBuilder SetID(string id)
            {
                // Int64.Parse throws FormatException for non-numeric text and OverflowException
                // beyond the long range; "42" gives ID 42.
                textMessage.ID = Int64.Parse(id);
                return this;
            }

            public TextMessageBuilder SetTitle(string title)
            {
                textMessage.Title = title;
                return this;
            }

            public TextMessageBuilder SetBody(string body)
            {
                textMessage.Body = body;
                return this;
            }

            public TextMessageBuilder SetIconPath(string iconPath)
            {
                textMessage.IconPath = iconPath;
                return this;
            }


            public TextMessageBuilder SetGroup(string group)
            {
                textMessage.Group = group;
                return this;
            }

            public TextMessageBuilder SetTag(string tag)
            {
                textMessage.Tag = tag;
                return this;
            }

            public TextMessageBuilder SetUniqueId(string uniqueId)
            {
                textMessage.UniqueId = uniqueId;
                return this;
            }

            /// <summary>
            /// Sets only ID, Title and Body, passing the ID through SetID as text. Every other
            /// property keeps its builder value, so with the parameterless builder NotiType stays
            /// TextTransfer while Group, Tag, IconPath and UniqueId stay null.
            /// </summary>
            public TextMessageBuilder SetTransferInfo(TextTransferInfo transferInfo, long id)
            {
                this.SetID(id.ToString())
                    .SetTitle(transferInfo.Title)
                    .SetBody(transferInfo.Body);

                return this;
            }
        }
    }
}
