/*
 * Builds a long-lasting, background-activated toast for transferred text. Its title is a formatted
 * resource string around the message title, and its body is the message text.
 */
using Quavilor.ValnoRia.Notification.Messages;
using Quavilor.Toast;
using System;

namespace Quavilor.ValnoRia.Notification.Toast.Maker
{
    public class TextToastMaker : ToastMaker<TextMessage>
    {
        public TextToastMaker(TextMessage message) : base(message)
        {
        }

        protected override void Initialize()
        {
            Toast.Duration = DurationOption.Long;
            Toast.LaunchType = ActivationTypeOption.Background;
            // Group "g", Tag "t" and UniqueId 7 give "Category=TextTransfer;Group=g;Tag=t;Id=7".
            Toast.LaunchArgs =
                "Category=TextTransfer;" +
                "Group=" + Message.Group + ";" +
                "Tag=" + Message.Tag + ";" +
                "Id=" + Message.UniqueId;
            Toast.TitleText = string.Format(GetResourceString("VALNORIA_NOTIFICATION_DEFER_TITLE_TEXT"), Message.Title);
            Toast.BodyStrings.Add(Message.Body);
        }

        protected override string GetIconSource()
        {
            // A path containing "Assets" anywhere is used unchanged. Any other path is treated as
            // relative to local app data.
            if (Message.IconPath.Contains(AssetsImagePathName))
            {
                return Message.IconPath;
            }
            return AppDataLocalPathPrefix + Message.IconPath;
        }
    }
}
