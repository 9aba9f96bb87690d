/*
 * Shows a toast from an XML payload. It parses the XML, builds a ToastNotification, applies the
 * expiration time, group and tag when given, and suppresses the popup for ghost toasts. It then
 * shows the toast through the app's default notifier and logs each step. Failures while building
 * or showing are logged and not rethrown, so callers get no sign that a toast failed.
 */
using Quavilor.Foundation.Diagnostics;
using System;
using Windows.Data.Xml.Dom;
using Windows.UI.Notifications;

namespace Quavilor.ValnoRia.Notification.Toast
{
    public sealed class ShowToastNotification
    {
        public static void ShowToast(string xml, string group, string tag, DateTimeOffset? expirationTime = null, bool isGhostToast = false)
        {
            try
            {
                XmlDocument toastXml = new XmlDocument();
                toastXml.LoadXml(xml);

                var toast = new ToastNotification(toastXml);
                // The Failed event can fire after Show returns, when delivery fails. The handler
                // only logs the error code.
                toast.Failed += Toast_Failed;

                LogManager.Instance.WriteMessage("---------------------------------");
                LogManager.Instance.Write("(+)");

                if (expirationTime != null)
                {
                    LogManager.Instance.WriteMessage(" ExpirationTime: " + expirationTime.ToString());
                    toast.ExpirationTime = expirationTime;
                }
                // A null or empty group or tag is skipped, which leaves the notification's own
                // default.
                if (!string.IsNullOrEmpty(group))
                {
                    LogManager.Instance.WriteMessage(" Group: " + group);
                    toast.Group = group;
                }
                if (!string.IsNullOrEmpty(tag))
                {
                    LogManager.Instance.WriteMessage(" Tag: " + tag);
                    toast.Tag = tag;
                }
                if (isGhostToast)
                {
                    // SuppressPopup places the toast in the notification center without showing
                    // the banner.
                    toast.SuppressPopup = true;
                }
                ToastNotificationManager.CreateToastNotifier().Show(toast);

                LogManager.Instance.WriteMessage(" TimeStamp: " + DateTime.Now.Ticks.ToString());
                LogManager.Instance.WriteMessage("---------------------------------");
            }
            catch (Exception ex)
            {
                // Malformed XML or a failure in Show ends up here, and the exception is logged and
                // swallowed.
                LogManager.Instance.Write(@"Exception : " + ex.Message);
                LogManager.Instance.Write(ex.StackTrace);
            }
        }

        private static void Toast_Failed(ToastNotification sender, ToastFailedEventArgs args)
        {
            LogManager.Instance.Write(string.Format("Error - {0}", args.ErrorCode));
        }
    }
}
