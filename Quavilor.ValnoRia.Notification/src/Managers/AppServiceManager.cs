/*
 * Turns notifications, transfers and status changes received from the phone into stored records,
 * message handlers, launched URIs and static event raises. RunNotificationService routes by
 * category: ordinary categories are checked for duplicates, stored, then handled; Removed marks
 * the matching stored thread before handling; IncomingCall and Alarm go straight to the handler.
 * URL and text transfers each create a deferred record keyed by the current UTC tick count, store
 * it, hand a message built from that record to its handler, and log an analytics event. Session
 * infos live in one shared static list that the property replaces with an empty list whenever it
 * would be null. All events are raised with a null sender.
 */
using Quavilor.Foundation.Diagnostics;
using Quavilor.Foundation.Tasks;
using Quavilor.ValnoRia.Notification.Configuration;
using Quavilor.ValnoRia.Notification.Connection;
using Quavilor.ValnoRia.Notification.Data;
using Quavilor.ValnoRia.Notification.DataContracts;
using Quavilor.ValnoRia.Notification.Messages;
using Quavilor.ValnoRia.Notification.Toast;
using Quavilor.ValnoRia.Settings;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Windows.ApplicationModel.AppService;
using Windows.ApplicationModel.Resources;
using Windows.Foundation.Collections;
using Windows.Storage;
using Windows.UI.Notifications;

using Quavilor.ValnoRia.Analytics;
using Quavilor.ValnoRia.Analytics.Events;
using Quavilor.ValnoRia.Analytics.Events.NonUI;
using Quavilor.ValnoRia.Settings.Authentication;

namespace Quavilor.ValnoRia.Notification.Managers
{
    public class AppServiceManager
    {
        /// <summary>
        /// Backing store for NotificationSessionInfos; read it through the property, which creates
        /// the list on first access.
        /// </summary>
        static List<NotificationSessionInfo> notificationSessionInfos;

        /// <summary>
        /// Written only by OnReconnectStatusChanged, so it holds the last status reported even when
        /// subscribers were not told of it.
        /// </summary>
        public static ReconnectStatus ReconnectionStatus { get; private set; }



        //-------------------------------------------------------------------------
        #region Public Events

        /// <summary>
        /// NotificationSessionInfos had changed.
        /// </summary>
        public static event EventHandler<List<NotificationSessionInfo>> NotificationSessionInfosUpdated;

        public static event EventHandler<ReconnectStatusChangedEventArgs> ReconnectStatusChanged;
        public static event EventHandler<string> IncomingCallStatusChanged;
        public static event EventHandler<MirroringInfoDataContract> OnServerOpened;


        #endregion


        /// <summary>
        /// Propagate to event subscribers that
        /// NotificationSessionInfos had changed.
        /// </summary>
        public static void OnNotificationSessionInfosUpdated(List<NotificationSessionInfo> notificationSessionInfos)
        {
            // The list must not be null because its Count is read before subscribers are invoked;
            // SetNotificationSessionInfos always passes the non-null backing field.
            LogManager.Instance.Write($"OnNotificationSessionInfosUpdated info count : {notificationSessionInfos.Count}");
            NotificationSessionInfosUpdated?.Invoke(null, notificationSessionInfos);
        }

        public static void OnReconnectStatusChanged(ReconnectStatusChangedEventArgs args)
        {
            LogManager.Instance.Write($"Status : {args.Status}");
            // Every status is recorded, but only Started is forwarded to ReconnectStatusChanged
            // subscribers; any other status changes ReconnectionStatus without raising the event.
            ReconnectionStatus = args.Status;
            if (ReconnectionStatus == ReconnectStatus.Started)
            {
                ReconnectStatusChanged?.Invoke(null, args);
            }
        }

        public static void OnIncomingCallStatusChanged(string callState)
        {
            IncomingCallStatusChanged?.Invoke(null, callState);
        }

        public static void OnMirroringServerOpened(MirroringInfoDataContract mirroringInfo)
        {
            OnServerOpened?.Invoke(null, mirroringInfo);
        }


        //-------------------------------------------------------------------------

        public static async Task RunNotificationService(NotificationData notificationInfo)
        {
            ValueSet returnMessage = new ValueSet();

            // A null notification returns before anything is logged or stored.
            if (notificationInfo == null)
            {
                return;
            }

            LogManager.Instance.Write($"Category : {notificationInfo.NotiCategory}");

            switch (notificationInfo.NotiCategory)
            {
                case NotificationCategory.System:
                case NotificationCategory.Message:
                case NotificationCategory.General:
                case NotificationCategory.MissedCall:
                    {
                        // A notification already stored is neither stored nor handled again, so a
                        // repeated delivery of the same data has no further effect.
                        if (await NotificationDataManager.Instance.NotificationExist(notificationInfo))
                        {
                            return;
                        }

                        // The flag is set before the message is built and the data stored, so both
                        // see the value false.
                        notificationInfo.IsMine = false;
                        NotificationMessage notiMessage = (new NotificationMessage.NotificationMessageBuilder())
                                                        .SetNotificationData(notificationInfo)
                                                        .Build();

                        // Storing happens before the handler runs, so the record exists while the
                        // message is being handled.
                        NotificationDataManager.Instance.AddData(notificationInfo, true);

                        await HandleNotificationMessage(notiMessage);
                        break;
                    }

                case NotificationCategory.Removed:
                    {
                        NotificationMessage notiMessage = (new NotificationMessage.NotificationMessageBuilder())
                          .SetNotificationData(notificationInfo)
                          .Build();

                        // The stored entry is matched to the incoming one by Ticks, and only the
                        // first match is marked. If nothing matches, the message is still passed
                        // to the handler.
                        NotificationData existData = (await NotificationDataManager.Instance.GetNotificationDataList(false)).Where(n => n.Ticks == notificationInfo.Ticks).FirstOrDefault();
                        if (existData != null)
                        { 
                            LogManager.Instance.Write("Notification type : REMOVED - Group(" + existData.Group + ") Tag(" + existData.Tag + ")");
                            NotificationDataManager.Instance.MarkMessageThreadAsRemovedFromPhone(existData.Group, existData.Tag, false);
                        }

                        await HandleNotificationMessage(notiMessage);
                        break;
                    }

                // These categories skip the duplicate check and are not added to the stored data.
                case NotificationCategory.IncomingCall:
                case NotificationCategory.Alarm:
                    {
                        NotificationMessage notiMessage = (new NotificationMessage.NotificationMessageBuilder())
                                   .SetNotificationData(notificationInfo)
                                   .Build();

                        await HandleNotificationMessage(notiMessage);
                        break;
                    }
            }
        }

        static async Task HandleNotificationMessage(NotificationMessage message)
        {
            // A null message is ignored, so callers need not check the builder result.
            if (message == null)
            {
                return;
            }

            NotificationMessageHandler handler = new NotificationMessageHandler(message);
            await handler.Handle();
        }

        public static void RunCleanUpService()
        {
            try
            {

                ValueSet notiMessage = new ValueSet();
                notiMessage.Add("NotiType", InterProcessMessageDetailType.CleanUp.ToString());
                LogManager.Instance.Write("(+)");

                // Clears this app's toast history. Any exception is logged with its stack trace
                // and swallowed, so callers never see a failure.
                ToastNotificationManager.History.Clear();
            }
            catch (Exception e)
            {
                LogManager.Instance.Write("Exception : " + e.Message);
                LogManager.Instance.Write(e.StackTrace);
            }

        }

        public static void RunDisconnectInfoService()
        {
            // The toast XML comes from resource strings through BuildDisconnectedToastXml and is
            // shown with a time seven seconds after now.
            LogManager.Instance.Write("(+)");

            // Show Toast Message
            ShowToastNotification.ShowToast(BuildDisconnectedToastXml(), InterProcessMessageDetailType.Disconnected.ToString(), InterProcessMessageDetailType.Disconnected.ToString(), DateTimeOffset.Now.AddSeconds(7), false);
        }

        public static async Task RunUrlTransferService(string title, string body, string shareId, FileDataContract fileInfo = null)
        {
            LogManager.Instance.Write("(+)");
            var iconPath = NotificationData.SharedContentsToastIconPath;

            // The folder is awaited before the record is created; its result is not used here.
            await FlowFolders.GetFlowFolder();
            // The id is the decimal string of the current UTC tick count, so ids from later calls
            // compare higher.
            var uniqueId = DateTime.UtcNow.Ticks.ToString();
            var notificationData = NotificationData.GetDeferNotificationData(title, body, NotificationCategory.URL, iconPath,
                        uniqueId,
                        Guid.Empty, false, shareId);

            NotificationDataManager.Instance.AddData(notificationData, true);
            // The message reuses the stored record's Group and Tag, so it and the record share the
            // same identifiers.
            URLMessage im = (new URLMessage.URLMessageBuilder())
                                            .SetTitle(title)
                                            .SetBody(body)
                                            .SetIconPath(iconPath)
                                            .SetGroup(notificationData.Group)
                                            .SetTag(notificationData.Tag)
                                            .Build();

            URLMessageHandler handler = new URLMessageHandler(im);
            handler.Handle();

            NonUIEventLog eventLog = new FlowHistoryTextReceivedEventLog();
            // The device type of the authenticated device is attached to the event as an integer.
            ValnoRiaAnalytics.Log(eventLog.AddConnectionType((int)AuthenticationLocalSettings.AuthenticatedDevice.DeviceType));
        }

        public static async Task RunTextTransferService(string title, string body, string shareId)
        {
            LogManager.Instance.Write("(+)");

            await FlowFolders.GetFlowFolder();
            var uniqueId = DateTime.UtcNow.Ticks.ToString();
            // The title is always the phone's device name, not a caller-supplied title, and the
            // body is stored as the record's Content.
            var notificationData = NotificationData.GetDeferNotificationData(
                ValnoRiaSettings.PhoneDeviceName,
                body,
                NotificationCategory.Text,
                NotificationData.TextTransferDefaultIconPath,
                uniqueId,
                Guid.Empty, false, shareId.ToString());

            NotificationDataManager.Instance.AddData(notificationData, true);

            TextMessage im = (new TextMessage.TextMessageBuilder())
                                            .SetTitle(notificationData.Title)
                                            .SetBody(notificationData.Content)
                                            .SetIconPath(NotificationData.TextTransferDefaultIconPath)
                                            .SetUniqueId(notificationData.UniqueID.ToString())
                                            .SetGroup(notificationData.Group)
                                            .SetTag(notificationData.Tag)
                                            .Build();

            TextMessageHandler handler = new TextMessageHandler(im);
            handler.Handle();

            NonUIEventLog eventLog = new FlowHistoryTextReceivedEventLog();
            ValnoRiaAnalytics.Log(eventLog.AddConnectionType((int)AuthenticationLocalSettings.AuthenticatedDevice.DeviceType));
        }

        public static async Task RunFileReceivingService(Messages.FileMessage message, bool isAutomationTest = false)
        {
            LogManager.Instance.Write("(+)");
            // The handler is awaited before LaunchUri is read, so the launch happens only after
            // handling has finished.
            await new FileMessageHandler(message).Handle();
            string path = message.LaunchUri.OriginalString;

            if (isAutomationTest)
            {
                // For example, a launch URI "scheme:Open" becomes
                // "scheme:Open;AutomationTest=true".
                path += ";AutomationTest=true";
            }

            // The launch result is only logged; a failed launch does not raise an error for the
            // caller.
            bool retValue = await Windows.System.Launcher.LaunchUriAsync(new Uri(path));
            LogManager.Instance.Write($"LaunchUriAsync : {retValue.ToString()}");
        }

        public static async Task RunClipboardService(bool isOn)
        {
            LogManager.Instance.Write("(+)");

            string status = isOn ? "On" : "Off";
            // For example, isOn true launches "sec-uap-valnoria:Clipboard?Status=On", and false
            // launches the same URI with Status=Off.
            await Windows.System.Launcher.LaunchUriAsync(new Uri($"sec-uap-valnoria:Clipboard?Status={status}"));
        }

        static string BuildDisconnectedToastXml()
        {
            // A view-independent loader reads strings without needing a UI view, so this also
            // works in background code.
            var resourceLoader = ResourceLoader.GetForViewIndependentUse();
            var toast = new global::Quavilor.Toast.ToastData
            {
                Duration = global::Quavilor.Toast.DurationOption.Long,
                LaunchType = global::Quavilor.Toast.ActivationTypeOption.Protocol,
                TitleText = resourceLoader.GetString("DisplayName"),
                BodyStrings =
                        {
                            resourceLoader.GetString("VALNORIA_TOAST_BODY_DISCONNECTED_PHONE"),
                       }
            };


            // The toast uses long duration and protocol activation, with the display name as its
            // title and the disconnected-phone text as its only body line.
            return toast.GetToastXmlString();
        }


        //-------------------------------------------------------------------------

        public static string GetPhoneName()
        {
            // Returns the name held by NotificationConnection; this manager keeps no copy of its
            // own.
            return NotificationConnection.DeviceName;
        }

        public static List<NotificationSessionInfo> NotificationSessionInfos
        {
            get
            {
                // Lazy creation means a caller reading the list before any assignment gets an
                // empty list rather than null.
                if (notificationSessionInfos == null)
                {
                    notificationSessionInfos = new List<NotificationSessionInfo>();
                }
                return notificationSessionInfos;
            }
            set
            {
                notificationSessionInfos = value;

                if (notificationSessionInfos != null)
                {
                    LogManager.Instance.Write($"NotificationSessionInfos Count : {notificationSessionInfos.Count()}");
                }
                else
                {
                    LogManager.Instance.Write("NotificationSessionInfos is null");
                    // Assigning null stores an empty list instead, so readers and
                    // OnNotificationSessionInfosUpdated never receive null.
                    notificationSessionInfos = new List<NotificationSessionInfo>();
                }
            }
        }

        /// <summary>
        /// Invoke OnNotificationSessionInfosUpdated function.
        /// Call this function when NotificationSessionInfos is updated
        /// </summary>
        /// <param name="infos"></param>
        public static void SetNotificationSessionInfos(List<NotificationSessionInfo> infos = null)
        {
            // Goes through the property setter, so a null argument becomes an empty list before
            // the broadcast.
            NotificationSessionInfos = infos;
            // The backing field is passed rather than infos, so a null argument is broadcast as an
            // empty list, not as null.
            OnNotificationSessionInfosUpdated(notificationSessionInfos);
        }
    }
}
