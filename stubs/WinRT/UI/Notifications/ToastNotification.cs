// Stand-in for the toast shell (Windows.UI.Notifications; the shell is a host program): each toast
// shown is written to standard output, its texts on one line, and kept in this process's toast
// history until it is removed by tag and group, the history is cleared or it expires.
using System;
using System.Collections.Generic;
using System.Linq;
using Windows.Data.Xml.Dom;
using Windows.Foundation;

namespace Windows.UI.Notifications
{
    public sealed class ToastNotification
    {
        public ToastNotification(XmlDocument content)
        {
            Content = content;
        }

        public event TypedEventHandler<ToastNotification, ToastFailedEventArgs> Failed;

        public XmlDocument Content { get; }

        public DateTimeOffset? ExpirationTime { get; set; }

        public string Group { get; set; } = string.Empty;

        public string Tag { get; set; } = string.Empty;

        public bool SuppressPopup { get; set; }
    }

    public sealed class ToastFailedEventArgs
    {
        private ToastFailedEventArgs()
        {
        }

        public Exception ErrorCode { get; }
    }

    public static class ToastNotificationManager
    {
        public static ToastNotificationHistory History { get; } = new ToastNotificationHistory();

        public static ToastNotifier CreateToastNotifier()
        {
            return new ToastNotifier();
        }
    }

    public sealed class ToastNotifier
    {
        internal ToastNotifier()
        {
        }

        public void Show(ToastNotification notification)
        {
            var texts = notification.Content.Document.GetElementsByTagName("text").Cast<global::System.Xml.XmlNode>().Select(text => text.InnerText);
            Console.WriteLine("Toast: " + string.Join(" | ", texts));
            ToastNotificationManager.History.Add(notification);
        }
    }

    public sealed class ToastNotificationHistory
    {
        private readonly List<ToastNotification> toasts = new List<ToastNotification>();

        internal ToastNotificationHistory()
        {
        }

        public IReadOnlyList<ToastNotification> GetHistory()
        {
            lock (toasts)
            {
                toasts.RemoveAll(toast => toast.ExpirationTime <= DateTimeOffset.Now);
                return toasts.ToList();
            }
        }

        public void Remove(string tag, string group)
        {
            lock (toasts)
            {
                toasts.RemoveAll(toast => toast.Tag == tag && toast.Group == group);
            }
        }

        public void Clear()
        {
            lock (toasts)
            {
                toasts.Clear();
            }
        }

        // A toast with the tag and group of one in the history replaces it.
        internal void Add(ToastNotification notification)
        {
            lock (toasts)
            {
                Remove(notification.Tag, notification.Group);
                toasts.Add(notification);
            }
        }
    }
}
