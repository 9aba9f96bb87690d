/*
 * Builds an alarm toast from a notification message. The toast uses background activation with
 * fixed alarm launch args, the alarm scenario, the notification's title and content, a fixed alarm
 * icon and a looping sound. It has a Dismiss button, plus a Snooze button only when the
 * notification data allows snoozing. Each overridden hook fills one part of the Toast object that
 * the base class holds.
 */
using Quavilor.ValnoRia.Notification.Data;
using Quavilor.ValnoRia.Notification.Messages;
using Quavilor.Toast;

namespace Quavilor.ValnoRia.Notification.Toast.Maker
{
    public class AlarmToastMaker : NotificationToastMaker
    {
        private const string AlarmLaunchArgs = "Category=Alarm";
        private const string AlarmDismissActionArgs = "Category=Alarm;ActionId=DISMISS";
        private const string AlarmSnoozeActionArgs = "Category=Alarm;ActionId=SNOOZE";

        private const string DismissStringKey = "VALNORIA_TOAST_BTN_DISMISS";
        private const string SnoozeStringKey = "VALNORIA_TOAST_BTN_SNOOZE";

        private const string AlarmIconFilePath = "Assets/Notifications/Toast Notification_Icon_Alarm.png";

        public AlarmToastMaker(NotificationMessage message) : base(message)
        {
        }

        /// <summary>
        /// Ghost status is read from the message itself, not from the notification data.
        /// </summary>
        protected override bool GetIsGhostToast()
        {
            return Message.IsGhostToast;
        }

        protected override void Initialize()
        {
            Toast.LaunchType = ActivationTypeOption.Background;
            Toast.LaunchArgs = AlarmLaunchArgs;

            // The alarm scenario is the Windows toast mode meant for alarms, and it keeps the
            // toast on screen until the user acts on it.
            Toast.Scenario = ScenarioOption.Alarm;

            Toast.TitleText = NotiData.Title;

            Toast.BodyStrings.Add(NotiData.Content);
        }

        protected override string GetIconSource()
        {
            return AlarmIconFilePath;
        }

        protected override void SetAudio()
        {
            // IsLoop set to true makes the sound repeat for as long as the toast stays up, not
            // play once.
            Toast.Audio = new ToastSound();
            Toast.Audio.IsLoop = true;
        }

        protected override void SetAction()
        {
            AddDismiss();
            AddSnooze();
        }

        private void AddDismiss()
        {
            Toast.Actions.Add(new ToastAction()
            {
                Content = GetResourceString(DismissStringKey),
                ActionType = GetActionType(),
                ActionArgs = AlarmDismissActionArgs
            });
        }

        private void AddSnooze()
        {
            // With snoozing disabled, Dismiss is the only button. The two buttons' args differ
            // only in their ActionId value.
            if (NotiData.IsSnoozeEnabled == false)
            {
                return;
            }
            Toast.Actions.Add(new ToastAction()
            {
                Content = GetResourceString(SnoozeStringKey),
                ActionType = GetActionType(),
                ActionArgs = AlarmSnoozeActionArgs
            });
        }
    }
}
