/*
 * Runs as the first stage of the notification parsing pipeline. It copies the core fields from the
 * phone's contract into the shared NotificationData. Later stages depend on values set here: image
 * file names and MMS parsing both use Ticks, and the toast stage runs after the alarm stage, which
 * reads IsReplyEnable from the source.
 */
using Quavilor.ValnoRia.Notification.Data;
using Quavilor.ValnoRia.Notification.DataContracts;
using Quavilor.ValnoRia.Notification.Managers;
using System;
using System.Linq;

namespace Quavilor.ValnoRia.Notification.DataConverter.Parser.Notification
{
    public class CommonNotificationParsingElement : NotificationParsingElement
    {
        public CommonNotificationParsingElement(NotificationDataContract source) :
            base(source)
        {

        }

        public override NotificationData Parse()
        {
            // The pipeline hands in data through SetData. Without it there is nothing to fill, and
            // null is passed on to the next stage.
            if (data == null)
            {
                return null;
            }

            // The contract's numeric Type is cast straight to NotificationCategory, with no range
            // check.
            data.NotiCategory = (NotificationCategory)source.Type;
            data.Count = source.Count;
            data.IsVisible = false;
            data.PackageName = source.PackageName;
            data.AppDisplayName = source.ApplicationName;
            data.Ticks = source.Ticks > DateTime.MaxValue.Ticks ? DateTime.Now.Ticks : source.Ticks;//If Ticks value is abnormal, replace it with current time
            // An empty title falls back to the application name, so a toast always has some
            // heading when the phone sends one of the two.
            data.Title = !string.IsNullOrEmpty(source.Title) ? source.Title : source.ApplicationName;
            data.Content = source.Text;
            data.DeviceType = NotificationData.GetDeviceType();
            if (!string.IsNullOrEmpty(source.Key))
            {
                SetKeyInformation();
            }

            // Chat fields are copied even when the key is missing, because they do not depend on
            // it.
            SetChatInformation();

            return data;
        }

        void SetKeyInformation()
        {
            data.Key = source.Key;

            // Group is the last '|'-separated segment of the key. For example, "a|b|c" gives "c".
            // A key with no '|' is used whole as the group.
            var keys = data.Key.Split('|');
            data.Group = keys.Last();

            // Tag is looked up from FlowKey rather than taken from the key, and the raw FlowKey is
            // stored alongside it.
            data.Tag = FlowKeyManager.Instance.GetTag(source.FlowKey);
            data.FlowKey = source.FlowKey;
            NotificationDataManager.Instance.SetReplyEnableIfNullKey(source.PackageName, source.Key, source.IsReplyEnable);
        }

        void SetChatInformation()
        {
            // A null sender becomes an empty string. The remaining chat fields are copied as they
            // are.
            data.Sender = string.IsNullOrEmpty(source.Sender) ? string.Empty : source.Sender;
            data.IsReplyEnable = source.IsReplyEnable;
            data.IsChat = source.IsChat;
            data.PhoneNumber = source.PhoneNumber;
            data.MsgId = source.MsgId;
            data.IsMMS = source.IsMMS;
            data.IsSuccessGettingMessage = source.IsSuccessGettingMessage;
        }
    }
}
