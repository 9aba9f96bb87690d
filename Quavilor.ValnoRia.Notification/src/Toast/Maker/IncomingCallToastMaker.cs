/*
 * Builds an incoming-call toast that uses the IncomingCall scenario, the notification's content as
 * its body and a looping sound. Whether it is shown as a ghost toast comes from the message. The
 * icon falls back to a bundled asset when the notification has no icon path.
 */
using Quavilor.ValnoRia.Notification.Messages;
using Quavilor.ValnoRia.Notification.Toast.Maker;
using Quavilor.Toast;

namespace Quavilor.ValnoRia.Notification.Toast.Maker
{
    public class IncomingCallToastMaker : NotificationToastMaker
    {
        private const string IncomingCallLaunchArgs = "Category=IncomingCall";
        private const string IncomingCallTitleStringKey = "VALNORIA_TOAST_TITLE_INCOMINGCALL_2";
        private const string IncomingCallIconFilePath = "Assets/Notifications/Toast Notification_Icon_Incoming Call.png";

        public IncomingCallToastMaker(NotificationMessage message) : base(message)
        {
        }

        protected override bool GetIsGhostToast()
        {
            return Message.IsGhostToast;
        }

        protected override void Initialize()
        {
            Toast.LaunchType = ActivationTypeOption.Foreground;
            Toast.LaunchArgs = IncomingCallLaunchArgs;
            Toast.Scenario = ScenarioOption.IncomingCall;
            Toast.TitleText = GetResourceString(IncomingCallTitleStringKey);
            Toast.BodyStrings.Add(NotiData.Content);
        }

        protected override string GetIconSource()
        {
            if (string.IsNullOrEmpty(NotiData.IconPath))
            {
                return IncomingCallIconFilePath;
            }
            return AppDataLocalPathPrefix + NotiData.IconPath;
        }

        /// <summary>
        /// Only looping is set on the sound. Every other ToastSound property keeps its default.
        /// </summary>
        protected override void SetAudio()
        {
            Toast.Audio = new ToastSound
            {
                IsLoop = true
            };
        }
    }
}
