/*
 * Runs as the last pipeline stage. It decides how the toast should behave. The toast is a "ghost"
 * when the phone sent neither sound nor vibration, when local do-not-disturb is on, or when the
 * alarm stage set IsAlarmOff. It is "silent" when the phone sent vibration without sound.
 */
using Quavilor.ValnoRia.Notification.Configuration;
using Quavilor.ValnoRia.Notification.Data;
using Quavilor.ValnoRia.Notification.DataContracts;

namespace Quavilor.ValnoRia.Notification.DataConverter.Parser.Notification
{
    public class ToastNotificationParsingElement : NotificationParsingElement
    {
        public ToastNotificationParsingElement(NotificationDataContract source) :
            base(source)
        { }

        public override NotificationData Parse()
        {
            if (data == null)
            {
                return null;
            }

            // The early return means a ghost toast never also gets IsSlientToast set.
            if (WantToBeQuiet())
            {
                data.IsGhostToast = true;
                return data;
            }

            // With sound on, neither flag is set, and both keep the false values assigned by the
            // constructor.
            if (IsVibrationMode())
            {
                data.IsSlientToast = true;
            }
            return data;
        }

        private bool WantToBeQuiet() =>
            IsMuted() || NotificationLocalSettings.DoNotDisturbMode || data.IsAlarmOff;

        private bool IsMuted() =>
            source.HasSound == false && source.HasVibrate == false;

        private bool IsVibrationMode() =>
            source.HasSound == false && source.HasVibrate == true;
    }
}
