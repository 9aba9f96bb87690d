/*
 * Builds a long-lasting toast for a received URL message. Clicking it uses protocol activation to
 * launch the HTTP URL that UrlExpression.GetHttpUrl extracts from the body.
 */
using Quavilor.ValnoRia.Notification.Messages;
using Quavilor.Toast;
using Quavilor.Data.RegularExpression;

namespace Quavilor.ValnoRia.Notification.Toast.Maker
{
    public class URLToastMaker : ToastMaker<URLMessage>
    {
        public URLToastMaker(URLMessage message) : base(message)
        {
        }

        protected override void Initialize()
        {
            string url = UrlExpression.GetHttpUrl(Message.Body, true);
            // This discards the ToastData that BuildToastXml just created. That is harmless only
            // because it happens in Initialize, before the image is added.
            Toast = new ToastData()
            {
                Duration = DurationOption.Long,
                LaunchType = ActivationTypeOption.Protocol,
                LaunchArgs = url,
                TitleText = Message.Title,
            };
            Toast.BodyStrings.Add(Message.Body);
        }

        /// <summary>
        /// A path containing "Assets" anywhere is used unchanged. Any other path gets the local app
        /// data prefix.
        /// </summary>
        protected override string GetIconSource()
        {
            if (Message.IconPath.Contains(AssetsImagePathName))
            {
                return Message.IconPath;
            }
            return AppDataLocalPathPrefix + Message.IconPath;
        }
    }
}
