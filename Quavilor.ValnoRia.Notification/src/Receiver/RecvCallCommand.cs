/*
 * Turns a phone call message into an incoming-call notification. Execute logs the start, builds
 * NotificationData from the call body, logs its fields, logs the end, and then hands the data to
 * AppServiceManager.RunNotificationService. While building the data it first reports the call
 * state to AppServiceManager. It then composes the display text from name, number type and number.
 * When the message carries a base64 avatar, it writes that avatar as a PNG in the local folder and
 * points the icon at the file name. Do-not-disturb mode turns the toast into a ghost toast.
 */
using Quavilor.ValnoRia.Analytics;
using Quavilor.ValnoRia.Analytics.Events.NonUI;
using Quavilor.ValnoRia.Notification.Configuration;
using Quavilor.ValnoRia.Notification.Data;
using Quavilor.ValnoRia.Notification.DataContracts;
using Quavilor.ValnoRia.Notification.Managers;
using Quavilor.ValnoRia.Settings.Authentication;
using Quavilor.ValnoRia.Version;
using Quavilor.Foundation.Diagnostics;
using Quavilor.Media.Imaging;
using System;
using System.Threading.Tasks;

namespace Quavilor.ValnoRia.Notification.Receiver
{
    public class RecvCallCommand : RecvFlowCommand
    {
        private const string CallTitle = "Incoming call on your phone";
        private const string CallString = "Incoming call";
        /// <summary>
        /// Only this exact, case-sensitive value counts as ringing; any other call state, including
        /// null, sets IsRemovedFromPhone to true.
        /// </summary>
        private const string RingingStatus = "RINGING";

        public RecvCallCommand(FlowMessage message)
            : base(message)
        {
        }

        public async override Task Execute()
        {
            LogStartMessage();
            NotificationData notiData = GetCallNotificationData();
            LogBodyMessage(notiData);
            LogEndMessage();
            await AppServiceManager.RunNotificationService(notiData);
        }

        #region private functions
        private NotificationData GetCallNotificationData()
        {
            CallDataContract callMsgCon = Message.Body.Call;
            // The call state is forwarded before any notification field is set, so the state
            // change is reported even though the notification is posted only later in Execute.
            AppServiceManager.OnIncomingCallStatusChanged(callMsgCon.CallState);

            // Group and Tag use the same constant for every call notification; Content and
            // IconPath start empty and are then filled by the two setters below.
            NotificationData notiData = new NotificationData()
            {
                NotiCategory = NotificationCategory.IncomingCall,
                Title = CallTitle,
                Content = "",
                IconPath = "",
                Group = CallString,
                Tag = CallString,
                IsRemovedFromPhone = callMsgCon.CallState != RingingStatus
            };

            SetCallContent(callMsgCon, notiData);
            SetCallIconPath(callMsgCon, notiData);

            if (NotificationLocalSettings.DoNotDisturbMode)
            {
                notiData.IsGhostToast = true;
            }

            return notiData;
        }

        private void SetCallContent(CallDataContract callMsgCont, NotificationData notiData)
        {
            if (!string.IsNullOrEmpty(callMsgCont.Name))
            {
                // With a name the content has two lines, e.g. name "X", type "Mobile" and number
                // "123" give "X\nMobile 123".
                notiData.Content = callMsgCont.Name + "\n" + GetNumberTypeCallContent(callMsgCont);
            }
            else
            {
                notiData.Content = GetNumberTypeCallContent(callMsgCont);
            }
        }

        private string GetNumberTypeCallContent(CallDataContract callMsgCont)
        {
            if (string.IsNullOrEmpty(callMsgCont.NumberType))
            {
                // Without a number type only the number is shown, and a null number stays null.
                return callMsgCont.Number;
            }
            return callMsgCont.NumberType + " " + callMsgCont.Number;
        }

        private void SetCallIconPath(CallDataContract callMsgCont, NotificationData notiData)
        {
            if (string.IsNullOrEmpty(callMsgCont.UserIconBase64))
            {
                // uses default icon
                return;
            }

            // FromBase64String throws FormatException on malformed input, and nothing in this
            // command catches it, so the notification is then not posted.
            byte[] buffer = Convert.FromBase64String(callMsgCont.UserIconBase64);
            // The file is named after the sanitized number, so a later call from the same number
            // writes to the same PNG; a null or empty number gives the name ".png".
            var filename = ToFileName(callMsgCont.Number) + ".png";
            var filepath = FlowFolders.LocalFolder + @"\" + filename;
            ImageUtility.SaveImageFile(buffer, filepath);

            // Only the bare file name is stored, not the full path, so readers of IconPath must
            // resolve it against the local folder.
            notiData.IconPath = filename;
        }

        /// <summary>
        /// Replaces each character that the platform forbids in file names with an underscore, one
        /// for one, so the length stays the same; e.g. on Windows "+1/555" becomes "+1_555".
        /// </summary>
        private static string ToFileName(string number)
        {
            if (string.IsNullOrEmpty(number))
            {
                return number;
            }

            char[] invalidChars = System.IO.Path.GetInvalidFileNameChars();
            char[] chars = number.ToCharArray();
            for (int i = 0; i < chars.Length; i++)
            {
                if (Array.IndexOf(invalidChars, chars[i]) >= 0)
                {
                    chars[i] = '_';
                }
            }
            return new string(chars);
        }

        private void LogBodyMessage(NotificationData notiData)
        {
            // Writes a call-specific header; the base class then writes each notification field on
            // its own line.
            LogManager.Instance.WriteMessage(" └ BODY(Call):");
            LogAlarmCallBodyMessage(notiData);
        }
        #endregion
    }
}
