/*
 * Base for toast makers fed a NotificationMessage. It extracts the notification data once for
 * subclasses and picks the activation type for action buttons.
 */
using Quavilor.ValnoRia.Notification.Data;
using Quavilor.ValnoRia.Notification.Messages;
using Quavilor.Toast;

namespace Quavilor.ValnoRia.Notification.Toast.Maker
{
    public abstract class NotificationToastMaker : ToastMaker<NotificationMessage>
    {
        protected const string HotspotIconFilePath = "Assets/Notifications/Toast Notification_Icon_Mobile Hotspot.png";

        protected NotificationData NotiData { get; private set; }

        public NotificationToastMaker(NotificationMessage message) : base(message)
        {
            // Set in the constructor, before Show triggers BuildToastXml. That way subclasses can
            // read NotiData in Initialize and GetIconSource.
            this.NotiData = message.GetNotificationData();
        }

        protected ActivationTypeOption GetActionType()
        {
            // With a reply task available, button clicks are activated in the background instead
            // of bringing the app forward.
            if (ToastReply.IsReplyTaskAvailable())
            {
                return ActivationTypeOption.Background;
            }
            return ActivationTypeOption.Foreground;
        }
    }
}
