/*
 * Message for a URL transfer with the same shape as TextMessage minus UniqueId, built only through
 * its nested URLMessageBuilder. A fresh builder stamps the current UTC ticks as ID and UrlTransfer
 * as NotiType. SetValues copies every property from a ValueSet. The fluent setters overwrite
 * fields one at a time, and Build returns the message.
 */
using System;
using Windows.Foundation.Collections;
using Quavilor.Foundation.Collections;

namespace Quavilor.ValnoRia.Notification.Messages
{
    public class URLMessage : IInterProcessMessage
    {
        public string NotiType { get; private set; }
        public string Title { get; private set; }
        public string Body { get; private set; }
        public string Group { get; private set; }
        public string Tag { get; private set; }
        public long ID { get; private set; }
        public string IconPath { get; private set; }

        private URLMessage()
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

        public class URLMessageBuilder : InterProcessMessageBuilder<URLMessage>
        {
            /// <summary>
            /// There is one instance per builder: Build returns it unchanged each time, so later
            /// setter calls reach messages already built.
            /// </summary>
            private URLMessage urlMessage = new URLMessage();

            public URLMessageBuilder()
            {
                urlMessage.ID = DateTime.UtcNow.Ticks;
                urlMessage.NotiType = InterProcessMessageDetailType.UrlTransfer.ToString();
            }

            /// <summary>
            /// Field initializers run before the base constructor, so urlMessage already exists by
            /// the time that base call could reach SetValues.
            /// </summary>
            public URLMessageBuilder(ValueSet valueSet) : base(valueSet)
            {
            }

            public override URLMessage Build()
            {
                return urlMessage;
            }

            protected override void SetValues(ValueSet valueSet)
            {
                // Each property is looked up by the name the lambda points at; as string yields
                // null for a value that is not a string.
                urlMessage.NotiType = ValueSetConverter.GetData<string>(valueSet, () => urlMessage.NotiType) as string;
                urlMessage.Title = ValueSetConverter.GetData<string>(valueSet, () => urlMessage.Title) as string;
                urlMessage.Body = ValueSetConverter.GetData<string>(valueSet, () => urlMessage.Body) as string;
                urlMessage.IconPath = ValueSetConverter.GetData<string>(valueSet, () => urlMessage.IconPath) as string;
                urlMessage.Group = ValueSetConverter.GetData<string>(valueSet, () => urlMessage.Group) as string;
                urlMessage.Tag = ValueSetConverter.GetData<string>(valueSet, () => urlMessage.Tag) as string;
                urlMessage.ID = (long)ValueSetConverter.GetData<long>(valueSet, () => urlMessage.ID);
            }

            public URLMessageBuilder SetID(string id)
            {
                // Throws on text that is not a whole number within the long range; "7" sets ID 7.
                urlMessage.ID = Int64.Parse(id);
                return this;
            }

            public URLMessageBuilder SetTitle(string title)
            {
                urlMessage.Title = title;
                return this;
            }

            public URLMessageBuilder SetBody(string body)
            {
                urlMessage.Body = body;
                return this;
            }

            public URLMessageBuilder SetIconPath(string iconPath)
            {
                urlMessage.IconPath = iconPath;
                return this;
            }

            public URLMessageBuilder SetGroup(string group)
            {
                urlMessage.Group = group;
                return this;
            }

            public URLMessageBuilder SetTag(string tag)
            {
                urlMessage.Tag = tag;
                return this;
            }

            /// <summary>
            /// Copies only Title and Body from the stored info, plus the ID passed in; IconPath,
            /// Group and Tag keep whatever the builder held.
            /// </summary>
            public URLMessageBuilder SetTransferInfo(URLTransferInfo transferInfo, long id)
            {
                this.SetID(id.ToString())
                    .SetTitle(transferInfo.Title)
                    .SetBody(transferInfo.Body);

                return this;
            }
        }
    }
}
