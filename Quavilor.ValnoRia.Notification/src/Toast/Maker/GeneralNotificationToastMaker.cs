/*
 * Builds the toast for every notification that NotificationToastMakerFactory does not send to the
 * hotspot, call or alarm makers. The title and content come from the notification data, but
 * messaging apps whose message could not be fetched show a localized warning body instead. The
 * launch args join the identifying fields of the notification. The icon is chosen by priority,
 * normal and hero images are added when their paths are set, the audio can be made silent, and an
 * inline reply box is added when replies are enabled.
 */
using Quavilor.ValnoRia.Notification.Messages;
using Quavilor.Toast;
using Quavilor.ValnoRia.Notification.Resource;

namespace Quavilor.ValnoRia.Notification.Toast.Maker
{
    public class GeneralNotificationToastMaker : NotificationToastMaker
    {
        private const string ReplyEnableInputIdName = "reply";

        private const string MessageAppToastBodyStringKey = "VALNORIA_WARNING_MSG_TURN_ON_AUTO_RETRIEVE_ON_YOUR_PHONE_2";

        private const string AndroidMessagingPackageName = "com.quavilor.android.messaging";
        private const string AndroidMMSPackageName = "com.android.mms";

        private const string SendIconFilePath = "Assets/Notifications/Toast Notification_Icons_Text send.png";

        public GeneralNotificationToastMaker(NotificationMessage message) : base(message)
        {
        }

        protected override bool GetIsGhostToast()
        {
            return Message.IsGhostToast;
        }

        protected override void Initialize()
        {
            Toast.Duration = DurationOption.Long;
            Toast.TitleText = NotiData.Title;
            if (IsFailedGettingMessage())
            {
                Toast.BodyStrings.Add(GetResourceString(MessageAppToastBodyStringKey));
            }
            else
            {
                Toast.BodyStrings.Add(NotiData.Content);
            }

            Toast.LaunchType = ActivationTypeOption.Foreground;
            // The result looks like
            // "PackageName=p;DisplayName=d;Group=g;Tag=t;Ticks=n;Key=k;FlowKey=f", with the values
            // inserted as they are.
            Toast.LaunchArgs = "PackageName=" + NotiData.PackageName + ";DisplayName=" + NotiData.AppDisplayName + ";"
             + string.Format("Group={0};Tag={1};Ticks={2};",
               NotiData.Group, NotiData.Tag, NotiData.Ticks)
               + "Key=" + NotiData.Key + ";FlowKey=" + NotiData.FlowKey;
        }

        private bool IsFailedGettingMessage()
        {
            // Contains does a substring match, so any package name that includes either name also
            // counts as a messaging app.
            bool isMessageApp = NotiData.PackageName.Contains(AndroidMessagingPackageName) || NotiData.PackageName.Contains(AndroidMMSPackageName);
            return isMessageApp && !NotiData.IsSuccessGettingMessage;
        }

        protected override void SetImage()
        {
            // The base image step runs only when one of the three icon sources is set. The normal
            // and hero images are checked separately, so one toast can carry all three.
            if (HasMainImage())
            {
                base.SetImage();
            }
            if (string.IsNullOrEmpty(NotiData.ImagePath) == false)
            {
                SetNormalImage();
            }
            if (string.IsNullOrEmpty(NotiData.HeroImagePath) == false)
            {
                SetHeroImage();
            }
        }

        protected override string GetIconSource()
        {
            // The priority is profile-with-icon, then profile, then app icon. For example, with
            // both profile paths set, the profile-with-icon path wins. With neither set,
            // GetIconPath is used even if IconPath is empty, which yields just the prefix.
            if (string.IsNullOrEmpty(NotiData.ProfileImageWithIconPath) == false)
            {
                return GetProfileImageWithIconPath();
            }
            if (string.IsNullOrEmpty(NotiData.ProfileImagePath) == false)
            {
                return GetProfileImagePath();
            }
            return GetIconPath();
        }

        private bool HasMainImage()
        {
            return string.IsNullOrEmpty(NotiData.ProfileImageWithIconPath) == false ||
                string.IsNullOrEmpty(NotiData.ProfileImagePath) == false ||
                string.IsNullOrEmpty(NotiData.IconPath) == false;
        }

        private void SetNormalImage()
        {
            AddImage(PlacementOption.AppLogoOverride, GetNormalImagePath());
        }

        private void SetHeroImage()
        {
            AddImage(PlacementOption.Hero, GetHeroImagePath());
        }

        private string GetProfileImageWithIconPath()
        {
            // Every stored image path is relative and is joined to AppDataLocalPathPrefix from the
            // base class.
            return AppDataLocalPathPrefix + NotiData.ProfileImageWithIconPath;
        }

        private string GetProfileImagePath()
        {
            return AppDataLocalPathPrefix + NotiData.ProfileImagePath;
        }

        private string GetIconPath()
        {
            return AppDataLocalPathPrefix + NotiData.IconPath;
        }

        private string GetNormalImagePath()
        {
            return AppDataLocalPathPrefix + NotiData.ImagePath;
        }

        private string GetHeroImagePath()
        {
            return AppDataLocalPathPrefix + NotiData.HeroImagePath;
        }

        protected override void SetAudio()
        {
            // Audio is changed only for silent toasts. Otherwise Toast.Audio is left as it is.
            if(NotiData.IsSlientToast == false)
            {
                return;
            }

            Toast.Audio = new ToastSound();
            Toast.Audio.IsLoop = false;
            Toast.Audio.IsSilent = true;
        }

        protected override void SetAction()
        {
            if(NotiData.IsReplyEnable == false)
            {
                return;
            }

            // The text the user types is returned under the input ID "reply".
            var input = new ToastInput
            {
                Id = ReplyEnableInputIdName,

                // Box in which the user can type into to respond to the notification.
                Type = InputTypeOption.Text,
            };
            Toast.Input = input;

            // The action args extend Toast.LaunchArgs with the phone number and message ID, so
            // Initialize must already have set LaunchArgs. The button shows the send icon with a
            // single space as its text.
            Toast.Actions.Add(new ToastAction
            {
                Content = " ",
                ActionType = GetActionType(),
                ActionArgs = Toast.LaunchArgs + ";PhoneNumber=" + NotiData.PhoneNumber + ";MsgId=" + NotiData.MsgId,
                ImageUri = SendIconFilePath,

                // Ties the action to the text input above.
                HintInputId = input.Id
            });
        }
    }
}
