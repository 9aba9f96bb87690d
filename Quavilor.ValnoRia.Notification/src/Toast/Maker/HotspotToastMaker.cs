/*
 * Builds the toast that offers use of the phone's mobile hotspot. It uses background activation
 * with fixed hotspot launch args, a localized title, a body formatted with the phone name and the
 * hotspot icon path from the base class. It has Use and Reject buttons whose args differ only in
 * their ActionId value.
 */
using Quavilor.ValnoRia.Notification.Messages;
using Quavilor.Toast;

namespace Quavilor.ValnoRia.Notification.Toast.Maker
{
    public class HotspotToastMaker : NotificationToastMaker
    {
        private const string MobileHotspotLaunchArgs = "Category=MobileHotspot;Group=MobileHotspot;Tag=MobileHotspot";

        private const string UseMobileHotspotTitleStringKey = "VALNORIA_TOAST_TITLE_USE_MOBILE_HOTSPOT";
        private const string UseMobileHotspotBodyStringKey = "VALNORIA_TOAST_BODY_USE_MOBILE_HOTSPOT";

        private const string HotspotUseActionArgs = "Category=MobileHotspot;ActionId=Use";
        private const string HotspotRejectActionArgs = "Category=MobileHotspot;ActionId=Reject";

        private const string UseStringKey = "VALNORIA_TOAST_BTN_USE";
        private const string RejectStringKey = "VALNORIA_TOAST_BTN_REJECT";

        public HotspotToastMaker(NotificationMessage message) : base(message)
        {
        }

        protected override void Initialize()
        {
            Toast.Duration = DurationOption.Long;
            Toast.LaunchType = ActivationTypeOption.Background;
            Toast.LaunchArgs = MobileHotspotLaunchArgs;

            Toast.TitleText = GetResourceString(UseMobileHotspotTitleStringKey);

            // The body resource string receives Message.PhoneName as format argument 0.
            Toast.BodyStrings.Add(string.Format(GetResourceString(UseMobileHotspotBodyStringKey), Message.PhoneName));
        }

        protected override string GetIconSource()
        {
            return HotspotIconFilePath;
        }

        protected override void SetAction()
        {
            // Buttons appear in the order they are added: Use first, then Reject.
            AddUse();
            AddReject();
        }

        private void AddUse()
        {
            Toast.Actions.Add(new ToastAction()
            {
                Content = GetResourceString(UseStringKey),
                ActionType = GetActionType(),
                ActionArgs = HotspotUseActionArgs
            });
        }

        private void AddReject()
        {
            Toast.Actions.Add(new ToastAction()
            {
                Content = GetResourceString(RejectStringKey),
                ActionType = GetActionType(),
                ActionArgs = HotspotRejectActionArgs
            });
        }
    }
}
