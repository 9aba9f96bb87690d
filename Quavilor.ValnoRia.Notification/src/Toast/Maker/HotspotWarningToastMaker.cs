/*
 * Builds a long-lasting, foreground-launched toast warning that any device can join the mobile
 * hotspot without a password, with OK and Cancel buttons. The ToastMaker pipeline calls Initialize
 * for the launch arguments, title and body, then SetImage with the hotspot icon from
 * GetIconSource, then SetAction. Both buttons carry the MobileHotspot category. OK sends ActionId
 * ForceUse and Cancel sends ActionId Disable. Each button's activation type comes from
 * GetActionType, so it runs in the background when a reply task is available.
 */
using Quavilor.Strings;
using Quavilor.Toast;
using Quavilor.ValnoRia.Notification.Messages;
using Quavilor.ValnoRia.Notification.Toast.Maker;

namespace Quavilor.ValnoRia.Notification.Toast.Maker
{
    public class HotspotWarningToastMaker : NotificationToastMaker
    {
        /// <summary>
        /// Semicolon-separated key=value pairs, the same form the other makers use for launch
        /// arguments.
        /// </summary>
        private const string MobileHotspotWarningLaunchArgs = "Category=MobileHotspot;Group=MobileHotspot;Tag=MobileHotspot";

        private const string HotspotWarningTitleStringKey = "RES_MAIN_PAIR_TEXT_NOTICE/Text";
        private const string HotspotWarningBodyStringKey = "SS_ANY_DEVICE_CAN_CONNECT_TO_YOUR_AP_WITHOUT_ENTERING_A_PASSWORD";
        private const string HotspotWarningForceUseActionArgs = "Category=MobileHotspot;ActionId=ForceUse";
        private const string HotspotWarningDisableActionArgs = "Category=MobileHotspot;ActionId=Disable";

        private const string OkStringKey = "VALNORIA_TOAST_BTN_OK";
        private const string CancelStringKey = "VALNORIA_GENERIC_BTN_CANCEL";

        public HotspotWarningToastMaker(NotificationMessage message) : base(message)
        {
        }

        protected override void Initialize()
        {
            Toast.Duration = DurationOption.Long;
            Toast.LaunchType = ActivationTypeOption.Foreground;
            Toast.LaunchArgs = MobileHotspotWarningLaunchArgs;
            Toast.TitleText = GetResourceString(HotspotWarningTitleStringKey);
            Toast.BodyStrings.Add(GetResourceString(HotspotWarningBodyStringKey));
        }

        protected override string GetIconSource()
        {
            return HotspotIconFilePath;
        }

        protected override void SetAction()
        {
            // Buttons are appended to Toast.Actions in this order, OK first.
            AddOK();
            AddCancel();
        }

        /// <summary>
        /// The resource text is passed through UpperCaseToFirstCharUpperCase before being used as
        /// the button label.
        /// </summary>
        private void AddOK()
        {
            Toast.Actions.Add(new ToastAction
            {
                Content = StringConverter.UpperCaseToFirstCharUpperCase(GetResourceString(OkStringKey)),
                ActionType = GetActionType(),
                ActionArgs = HotspotWarningForceUseActionArgs
            });
        }

        private void AddCancel()
        {
            Toast.Actions.Add(new ToastAction
            {
                Content = StringConverter.UpperCaseToFirstCharUpperCase(GetResourceString(CancelStringKey)),
                ActionType = GetActionType(),
                ActionArgs = HotspotWarningDisableActionArgs
            });
        }
    }
}
