/*
 * Runs as the alarm stage of the pipeline. It marks a notification as supporting the alarm toggle
 * only when the phone allows replies and reports notification version 12 or higher. It copies
 * IsAlarmOff only in that case. The toast stage later reads IsAlarmOff to decide whether to stay
 * quiet.
 */
using Quavilor.ValnoRia.Notification.Data;
using Quavilor.ValnoRia.Notification.DataContracts;
using Quavilor.ValnoRia.Version;

namespace Quavilor.ValnoRia.Notification.DataConverter.Parser.Notification
{
    public class NotificationAlarmNotificationParsingElement : NotificationParsingElement
    {
        public NotificationAlarmNotificationParsingElement(NotificationDataContract source) :
            base(source)
        {
        }

        public override NotificationData Parse()
        {
            if (data == null)
            {
                return null;
            }

            if (IsNotificationAlarmSupported())
            {
                data.NotificationAlarmSupport = true;
                data.IsAlarmOff = source.IsAlarmOff;
                return data;
            }

            // When the feature is unsupported, both flags are forced to false, so a phone-sent
            // IsAlarmOff cannot silence the toast.
            data.NotificationAlarmSupport = false;
            data.IsAlarmOff = false;

            return data;
        }

        private bool IsNotificationAlarmSupported() =>
            source.IsReplyEnable &&
            VersionChecker.Instance.IsTargetDeviceNotificationVersionEqualOrHigherThanThisVersion(12);
    }
}
