/*
 * Chooses the toast maker for a notification message by comparing its NotiType string with
 * InterProcessMessageDetailType names. Each Create call builds a new maker for the stored message.
 */
using Quavilor.ValnoRia.Notification.Messages;

namespace Quavilor.ValnoRia.Notification.Toast.Maker
{
    public class NotificationToastMakerFactory : ToastMakerAbstractFactory<NotificationMessage>
    {
        private NotificationMessage message;

        public NotificationToastMakerFactory(NotificationMessage message)
        {
            this.message = message;
        }

        public override ToastMaker<NotificationMessage> Create()
        {
            return CreateNotificationToastMaker(message);
        }

        private static ToastMaker<NotificationMessage> CreateNotificationToastMaker(NotificationMessage message)
        {
            // The hotspot type is checked before the notification data check, so hotspot toasts
            // are built even when the message has no data. IsWarning selects the warning variant.
            if (message.NotiType == InterProcessMessageDetailType.MobileHotspot.ToString())
            {
                if (message.IsWarning)
                {
                    return new HotspotWarningToastMaker(message);
                }
                return new HotspotToastMaker(message);
            }

            if (message.GetNotificationData() == null)
            {
                // A message without notification data yields a null maker, so callers of Create
                // must handle null.
                return null;
            }
            if (message.NotiType == InterProcessMessageDetailType.IncomingCall.ToString())
            {
                return new IncomingCallToastMaker(message);
            }
            else if (message.NotiType == InterProcessMessageDetailType.Alarm.ToString())
            {
                return new AlarmToastMaker(message);
            }
            else
            {
                // Every other type, including unrecognized ones, falls through to the general
                // maker.
                return new GeneralNotificationToastMaker(message);
            }
        }
    }
}
