/*
 * Handles a notification message from another process by acting on toasts directly rather than
 * through storage: both storage overrides do nothing, and loading always reports false. Handle
 * parses the message's NotiType and then takes one of four actions. It removes a matching toast
 * from the history, removes or shows a toast for alarms and incoming calls depending on
 * NotiData.IsRemovedFromPhone, shows a hotspot toast only when Wi-Fi is available, or shows a
 * general toast. NotiData is taken from the message once, in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Quavilor.Foundation.Diagnostics;
using Quavilor.Foundation.Utility;
using Quavilor.ValnoRia.Notification;
using Quavilor.ValnoRia.Notification.Data;
using Quavilor.ValnoRia.Notification.Messages;
using Quavilor.ValnoRia.Notification.Toast;
using Quavilor.ValnoRia.Notification.Toast.Maker;
using Windows.UI.Notifications;
namespace Quavilor.ValnoRia.Notification.Messages
{
    public class NotificationMessageHandler : InterProcessMessageHandler<NotificationMessage>
    {
        /// <summary>
        /// Key under which a toast's launch arguments carry the ticks value that RemoveToast
        /// compares with Message.Ticks.
        /// </summary>
        private const String TicksKeyName = "Ticks";
        private const String ToastLaunchAttributeName = "launch";

        public NotificationData NotiData { get; private set; }

        public NotificationMessageHandler(NotificationMessage Message) : base(Message)
        {
            NotiData = Message.GetNotificationData();
        }

        public async override Task SaveDataToStorage()
        {
        }

        public async override Task<Boolean> LoadDataFromStorage()
        {
            return false;
        }
        
        public async override Task Handle()
        {
            try
            {
                InterProcessMessageDetailType msgDetailType = InterProcessMessageDetailType.Invalid;
                // The return value of TryParse is not checked; whatever value it leaves is what
                // the check and switch below see.
                Enum.TryParse(Message.NotiType, out msgDetailType);

                if (msgDetailType == InterProcessMessageDetailType.Invalid)
                {
                    return;
                }

                switch (msgDetailType)
                {
                    case InterProcessMessageDetailType.NotificationRemoved:
                        RemoveToast();
                        break;

                    case InterProcessMessageDetailType.Alarm:
                    case InterProcessMessageDetailType.IncomingCall:
                        {
                            LogManager.Instance.Write($"IsRemovedFromPhone: {NotiData.IsRemovedFromPhone}");

                            // Removal here goes by NotiData's Tag and Group, not by the ticks
                            // match used for NotificationRemoved.
                            if (NotiData.IsRemovedFromPhone)
                            {
                                await RemoveNotificationHistory();
                            }
                            else
                            {
                                ShowToast();
                            }
                        }
                        break;

                    case InterProcessMessageDetailType.MobileHotspot:
                        {
                            Boolean isWiFiAvailable = Quavilor.Devices.Radios.RadioController.IsWiFiAvailable();

                            // Without Wi-Fi the method returns before ShowToast, so no toast is
                            // shown and Toast stays unchanged.
                            if (!isWiFiAvailable)
                            {
                                return;
                            }
                          }
                        ShowToast();
                        break;

                    case InterProcessMessageDetailType.GeneralNoti:
                        ShowToast();
                        break;
                }
            }
            catch (Exception e)
            {
                LogManager.Instance.Write($"Exception : {e.Message}");
                LogManager.Instance.Write(e.StackTrace);
            }
        }

        /// <summary>
        /// Scans the toast history and removes only the first toast whose launch ticks equal
        /// Message.Ticks; a toast without ticks is skipped even when Message.Ticks is empty.
        /// </summary>
        private void RemoveToast()
        {
            IReadOnlyList<ToastNotification> toastList = ToastNotificationManager.History.GetHistory();
            foreach (ToastNotification toast in toastList)
            {
                String ticks = GetToastTicks(toast);
                if (!String.IsNullOrEmpty(ticks) && (ticks == this.Message.Ticks))
                {
                    ToastNotificationManager.History.Remove(toast.Tag, toast.Group);
                    break;
                }
            }
        }

        /// <summary>
        /// Reads the launch attribute of the toast's root XML element and splits it into arguments
        /// with InterProcessMessageParser. Returns the Ticks entry, or an empty string when either
        /// the attribute or the key is absent.
        /// </summary>
        private String GetToastTicks(ToastNotification toast)
        {
            String launchAttribute = toast.Content.DocumentElement.GetAttribute(ToastLaunchAttributeName);
            if (String.IsNullOrEmpty(launchAttribute))
            {
                return String.Empty;
            }

            Dictionary<String, String> argumentDictionary = InterProcessMessageParser.ArgumentToDictionary(launchAttribute);

            if (!argumentDictionary.ContainsKey(TicksKeyName))
            {
                return String.Empty;
            }

            return argumentDictionary[TicksKeyName].ToString();
        }

        /// <summary>
        /// Waits 500 milliseconds, then removes the history entry matching NotiData's Tag and
        /// Group.
        /// </summary>
        private async Task RemoveNotificationHistory()
        {
            await Task.Delay(500);
            ToastNotificationManager.History.Remove(NotiData.Tag, NotiData.Group); 
        }

        /// <summary>
        /// The null-conditional calls cover a factory that returns no maker: nothing is shown and
        /// Toast becomes null.
        /// </summary>
        private void ShowToast()
        {
            ToastMaker<NotificationMessage> toastMaker = ToastMakerFactory<NotificationMessage>.GetToastMaker(new NotificationToastMakerFactory(Message));
            toastMaker?.Show();
            Toast = toastMaker?.GetToast();
        }
    }
}
