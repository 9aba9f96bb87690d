/*
 * Exercises the ConnectionManagerService jobs by calling them by name over the app-service
 * channel. Each test checks three outputs: commands the phone receives, callbacks the app
 * receives, and local state such as stored notifications and toasts. Phone messages are sent as
 * JSON text through phoneChannel. Because results can appear after a call returns, most checks
 * wait with WaitUntil, NextPhoneCommand or NextCallback rather than read once. Notification builds
 * a message, and Stored and Toast find its results by the ticks it carries.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using ConnectionManagerService;
using Phone;
using Quavilor.ApplicationModel.AppService;
using Quavilor.Foundation.Diagnostics;
using Quavilor.ValnoRia.Settings;
using Quavilor.ValnoRia.Settings.Authentication;
using Quavilor.ValnoRia.Notification.Configuration;
using Quavilor.ValnoRia.Notification.Data;
using Quavilor.ValnoRia.Notification.Managers;
using Windows.ApplicationModel.AppService;
using Windows.UI.Notifications;
using Windows.Foundation.Collections;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The ConnectionManagerService jobs through ChildService on the app-service channel, as the
    /// program joins it, with the phone stand-in's notification channel on a free port.
    /// </summary>
    public class ChildServiceTests : ServiceSession
    {
        /// <summary>
        /// Only key, flowKey, ticks and title vary; everything else is fixed. The ticks later
        /// identify both the stored record and its toast. Values are concatenated without escaping,
        /// so they must contain no quotes.
        /// </summary>
        private static string Notification(string key, string flowKey, long ticks, string title) =>
            "{\"CMD\":\"RecvDeviceNotificationEventCommand\",\"VERSION\":14,\"BODY\":{\"notificationData\":{" +
            "\"type\":3,\"key\":\"" + key + "\",\"flowKey\":\"" + flowKey + "\",\"packageName\":\"com.example.app\"," +
            "\"applicationName\":\"Example\",\"title\":\"" + title + "\",\"text\":\"World\",\"sender\":\"\",\"phoneNumber\":\"\",\"msgId\":\"\"," +
            "\"ticks\":" + ticks + ",\"count\":1,\"isReplyEnable\":true,\"isChat\":false,\"isSuccessGettingMessage\":true," +
            "\"hasSound\":true,\"hasVibrate\":true,\"isAlarmOff\":false}}}";

        /// <summary>
        /// Reads the stored list synchronously through Result and returns the entry with these
        /// ticks, or null while it is not yet stored.
        /// </summary>
        private static NotificationData Stored(long ticks) =>
            NotificationDataManager.Instance.GetNotificationDataList(true).Result.FirstOrDefault(n => n.Ticks == ticks);

        /// <summary>
        /// GetHistory drops expired toasts before matching. Tests pass the ticks, which appear in
        /// the launch attribute of the notification's toast.
        /// </summary>
        private static ToastNotification Toast(string launchPart) =>
            ToastNotificationManager.History.GetHistory().FirstOrDefault(t => t.Content.DocumentElement.GetAttribute("launch").Contains(launchPart));

        /// <summary>
        /// The history appends, and a toast with the same tag and group replaces the older one, so
        /// the last match is the newest toast with this scenario.
        /// </summary>
        private static ToastNotification ToastWithScenario(string scenario) =>
            ToastNotificationManager.History.GetHistory().LastOrDefault(t => t.Content.DocumentElement.GetAttribute("scenario") == scenario);

        [Fact]
        public void SessionStartsWithTheHandshakeAnswersItsQueriesAndStopsAndRestarts()
        {
            Call("StartService");
            Assert.Contains("\"authConfigInfoData\"", NextPhoneCommand("RecvHandshakeCommand"));
            // Polls until the phone's answer to the handshake has set its notification version to
            // at least 14.
            WaitUntil(() => (bool)Call("IsTargetDeviceNotificationVersionEqualOrHigherThanThisVersion", 14));

            Assert.Equal(true, Call("IsNotificationSessionStarted"));
            var infos = (string)Call("GetNotificationSessionInfos");
            Assert.Contains("<Mac>127.0.0.1</Mac>", infos);
            Assert.Contains("<IsConnected>true</IsConnected>", infos);
            Assert.Contains("\"IsConnected\":true", NextCallback("NotificationSessionInfosUpdated"));
            Assert.Equal("Phone", Call("GetConnectedDeviceName"));
            Assert.Equal(0, Call("GetReconnectStatus"));
            Assert.IsType<ulong>(Call("GetMACAddressOfPC"));

            Call("StopNotificationSession");
            NextCallback("OnSessionClosed");
            WaitUntil(() => !(bool)Call("IsNotificationSessionStarted"));

            // Only the session was stopped and the service is still running, so CheckMac can
            // reconnect and send a new handshake.
            Call("CheckMac");
            NextPhoneCommand("RecvHandshakeCommand");
            WaitUntil(() => (bool)Call("IsNotificationSessionStarted"));

            Call("StopService");
            WaitUntil(() => !(bool)Call("IsNotificationSessionStarted"));
            // Stopping the service keeps the authenticated device, unlike a handshake that gets no
            // answer in the next test.
            Assert.NotNull(AuthenticationLocalSettings.AuthenticatedDevice);
        }

        [Fact]
        public void PhoneThatNeverAnswersTheHandshakeIsDroppedAndItsAuthenticationForgotten()
        {
            // The session is pointed at a separate channel created with false; the test expects
            // the session to close and the authenticated device to be cleared.
            using (var silent = new NotificationChannel(phone, false))
            {
                ValnoRiaSettings.NotificationPortNumber = silent.Port;
                Call("StartService");
                NextCallback("OnSessionClosed");
                Assert.Null(AuthenticationLocalSettings.AuthenticatedDevice);
                WaitUntil(() => !(bool)Call("IsNotificationSessionStarted"));
            }
        }

        [Fact]
        public void NotificationFromThePhoneIsStoredShownAndReportedAndItsRemovalRemovesTheToast()
        {
            StartSession();
            var ticks = DateTime.Now.Ticks;
            // Wait blocks until the send completes, so the callback wait below starts after the
            // message is out.
            phoneChannel.Send(Notification("0|com.example.app|1|null|10001", "fk-1", ticks, "Hello")).Wait();

            // The callback must name the stored record's UniqueID, and its text must contain
            // "CommandType":0.
            var updated = NextCallback("NotificationDataUpdated", "\"CommandType\":0,");
            var stored = Stored(ticks);
            Assert.Contains(stored.UniqueID.ToString(), updated);
            Assert.Equal(new[] { "Example", "Hello", "World" }, new[] { stored.AppDisplayName, stored.Title, stored.Content });
            WaitUntil(() => Toast(ticks.ToString()) != null);

            // The removal names the notification only by its ticks, the same value that identifies
            // its toast.
            phoneChannel.Send("{\"CMD\":\"RecvRemoveNotificationCommand\",\"VERSION\":14,\"BODY\":{\"notificationData\":{\"ticks\":" + ticks + "}}}").Wait();
            WaitUntil(() => Toast(ticks.ToString()) == null);
        }

        [Fact]
        public void IncomingCallAndAlarmShowTheirToastsAndDoNotDisturbMakesThemGhosts()
        {
            StartSession();
            phoneChannel.Send("{\"CMD\":\"RecvCallCommand\",\"VERSION\":14,\"BODY\":{\"callData\":{\"bVideoCallFlag\":false,\"sName\":\"Anna\",\"sNumber\":\"5550100\",\"sCallState\":\"RINGING\",\"sNumberType\":\"Mobile\"}}}").Wait();
            // The status sent as sCallState, RINGING, must reach the app as the callback's first
            // parameter.
            Assert.Equal("OnIncomingCallStatusChanged RINGING", NextCallback("OnIncomingCallStatusChanged"));
            WaitUntil(() => ToastWithScenario("incomingCall") != null);

            // Do-not-disturb is switched on between the call and the alarm, so only the alarm
            // toast gets SuppressPopup and the call toast keeps its popup.
            Call("SetDoNotDisturbMode", true);
            phoneChannel.Send("{\"CMD\":\"RecvAlarmCommand\",\"VERSION\":14,\"BODY\":{\"alarmData\":{\"sName\":\"Wake up\",\"sTime\":\"07:00\",\"sAlertTime\":\"07:00\",\"sAlarmStatus\":\"Alert\",\"bSzActive\":true}}}").Wait();
            WaitUntil(() => ToastWithScenario("alarm") != null);
            Assert.True(ToastWithScenario("alarm").SuppressPopup);
            Assert.False(ToastWithScenario("incomingCall").SuppressPopup);
        }

        [Fact]
        public void ReplyAndResendReachThePhoneAndTheReplyIsStored()
        {
            StartSession();
            var ticks = DateTime.Now.Ticks;
            phoneChannel.Send(Notification("0|com.example.chat|1|null|20001", "fk-2", ticks, "Kim")).Wait();
            WaitUntil(() => Stored(ticks) != null);
            var stored = Stored(ticks);

            // The reply names the thread by the stored key, group and tag, and the phone must
            // receive it with the original flowKey fk-2.
            Call("Reply", "{\"PackageName\":\"com.example.chat\",\"Key\":\"" + stored.Key + "\",\"Content\":\"On my way\",\"PhoneNumber\":\"\",\"MsgId\":\"\",\"Group\":\"" + stored.Group + "\",\"Tag\":\"" + stored.Tag + "\"}");
            var reply = NextPhoneCommand("RecvReplyCommand");
            Assert.Contains("\"text\":\"On my way\"", reply);
            Assert.Contains("\"flowKey\":\"fk-2\"", reply);
            NotificationData mine = null;
            // The reply is stored as the user's own message under the same tag, titled with the
            // sender, Kim.
            WaitUntil(() => (mine = NotificationDataManager.Instance.GetNotificationDataList(true).Result.FirstOrDefault(n => n.IsMine && n.Tag == stored.Tag)) != null);
            Assert.Equal(new object[] { "On my way", "Kim" }, new object[] { mine.Content, mine.Title });

            // newTicks is one above the stored reply's ticks, and the resent reply must carry it.
            var newTicks = mine.Ticks + 1;
            Call("ResendReply", stored.Group, stored.Tag, mine.Ticks, newTicks);
            Assert.Contains("\"ticks\":" + newTicks, NextPhoneCommand("RecvReplyCommand"));
        }

        [Fact]
        public void ReadRemovedAlarmRemoveAndDeleteChangeTheStoredNotificationAndTellThePhone()
        {
            StartSession();
            var ticks = DateTime.Now.Ticks;
            var key = "0|com.example.app|1|null|30001";
            phoneChannel.Send(Notification(key, "fk-3", ticks, "News")).Wait();
            WaitUntil(() => Stored(ticks) != null);
            var stored = Stored(ticks);

            // Each change waits for its flag on the same record before the next call, so a failure
            // points at a single job.
            Call("MarkMessageThreadAsRead", stored.Group, stored.Tag, true);
            WaitUntil(() => Stored(ticks).IsRead);
            Call("SetIsRemovedNotification", stored.UniqueID.ToString(), true);
            WaitUntil(() => Stored(ticks).IsRemovedFile);
            Call("SetNotificationAlarm", "fk-3", "com.example.app", true, true);
            Assert.Contains("\"isAlarmOff\":true", NextPhoneCommand("RecvRegisterNotificationAlarmCommand"));
            WaitUntil(() => Stored(ticks).IsAlarmOff);

            // Remove tells the phone and marks the record deleted, but Stored still finds it;
            // DeleteNotificationData below is what drops it.
            Call("Remove", key, stored.Group, stored.Tag);
            Assert.Contains("\"key\":\"" + key + "\"", NextPhoneCommand("RecvRemoveNotificationCommand"));
            WaitUntil(() => Stored(ticks).IsDeleted);

            Call("DeleteNotificationData", new List<Guid> { stored.UniqueID }, (int)NotificationDataType.Notifications, new List<string> { key });
            Assert.Contains("\"key\":\"" + key + "\"", NextPhoneCommand("RecvRemoveNotificationCommand"));
            WaitUntil(() => Stored(ticks) == null);
        }

        [Fact]
        public void MirroringCommandReachesThePhoneAndItsAnswerReachesTheApp()
        {
            StartSession();
            // INIT with main port 7236 must reach the phone as its cmdType and mainPortNum fields.
            Call("SendMirroringCommand", (int)MirroringCommandType.INIT, 7236, "aXY=");
            var command = NextPhoneCommand("RecvMirroringControlCommand");
            Assert.Contains("\"cmdType\":\"INIT\"", command);
            Assert.Contains("\"mainPortNum\":7236", command);

            // The phone's INIT_OPEN answer must reach the app as the OnMainServerOpened callback.
            phoneChannel.Send("{\"CMD\":\"RecvMirroringControlCommand\",\"VERSION\":14,\"BODY\":{\"mirroringInfoData\":{\"cmdType\":\"INIT_OPEN\",\"hostName\":\"127.0.0.1\",\"mainPortNum\":7237,\"version\":5}}}").Wait();
            Assert.Equal("OnMainServerOpened INIT_OPEN", NextCallback("OnMainServerOpened"));
        }

        [Fact]
        public void FileHelpersAnswerForLocalFilesAndFolders()
        {
            var folder = Path.Combine(TestData.Folder, "Shared");
            Directory.CreateDirectory(folder);
            var file = Path.Combine(folder, "note.txt");
            // Five characters make the file 5 bytes, returned as a long. A path to a file is not a
            // folder, and a missing file can't be launched, so LaunchFile returns false.
            File.WriteAllText(file, "12345");

            Assert.Equal(true, Call("IsFolderAccessible", folder));
            Assert.Equal(new object[] { true, false }, new[] { Call("IsFileExist", file), Call("IsFileExist", file + ".missing") });
            Assert.Equal(new object[] { true, false }, new[] { Call("IsFolderExist", folder), Call("IsFolderExist", file) });
            Assert.Equal(5L, Call("GetFileSize", file));
            Assert.Equal(false, Call("LaunchFile", file + ".missing"));
        }
    }
}
