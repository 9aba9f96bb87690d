/*
 * Sends results from toast actions back as JSON commands through two files in the app's local
 * folder. The encrypted JSON is written first, then the trigger file is rewritten with the current
 * time. Each Send method builds one command type and goes through SendJson. Other helpers check
 * whether the background task named ReplyTask is registered and record the clipboard-block choice.
 */
using Quavilor.Foundation.Diagnostics;
using System;
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading.Tasks;
using Windows.ApplicationModel.Background;
using Windows.Storage;
using Windows.Storage.Streams;
using Quavilor.ValnoRia.Notification.Sender;
using Quavilor.Security.Cryptography;
using Quavilor.ValnoRia.Notification.Configuration;
using Quavilor.ValnoRia.Notification.Data;

namespace Quavilor.ValnoRia.Notification.Toast
{
    public static class ToastReply
    {
        private static readonly string ReplyTaskName = "ReplyTask";
        public const string ReplyResultFileName = "reply_result.txt";
        public const string ReplyTriggerFileName = "reply_trigger.txt";
        private const string BlockClipboardToastActionName = "Block";

        public static bool IsReplyTaskAvailable()
        {
            var replyTask = GetReplyTaskRegistration();
            var isTaskAvailable = replyTask != null;
            LogManager.Instance.Write($"{isTaskAvailable}");

            return isTaskAvailable;
        }

        private static IBackgroundTaskRegistration GetReplyTaskRegistration()
        {
            // The match is on the exact task name, and the result is null when no such task is
            // registered.
            return BackgroundTaskRegistration.AllTasks.Values.FirstOrDefault(i => i.Name.Equals(ReplyTaskName));
        }

        public static async Task SetClipboardOption(string action)
        {
            // Only the exact string "Block" changes the setting. Nothing here ever sets it back to
            // false.
            if (action == BlockClipboardToastActionName)
            {
                NotificationLocalSettings.IsBlockClipboardToast = true;
            }
        }

        public static async Task SendAlarm(string result)
        {
            await SendJson(new SendAlarmCommand(result).GetJsonString());
        }

        public static async Task SendCall(string result)
        {
            await SendJson(new SendCallCommand(result).GetJsonString());
        }

        public static async Task SendHotspotStart(bool force)
        {
            await SendJson(new SendHotspotControlCommand(true, force).GetJsonString());
        }

        public static async Task SendHotspotStop()
        {
            // Stopping always passes true as the second argument. Starting passes the caller's
            // force value.
            await SendJson(new SendHotspotControlCommand(false, true).GetJsonString());
        }

        public static async Task SendReply(NotificationReplyMessage notificationReplyMessage)
        {
            await SendJson(new SendNotificationCommand(notificationReplyMessage, 0).GetJsonString());
        }

        public static async Task SendJson(string jsonString)
        {
            var folder = ApplicationData.Current.LocalFolder;

            // The result must be written before the trigger, so that the new result is already in
            // place when the trigger file changes.
            await WriteReply(folder, jsonString);
            await NotifyReply(folder);
        }

        private static async Task WriteReply(StorageFolder localFolder, string jsonString)
        {
            // The JSON is encrypted with AesCryptography before it is written. The trigger file
            // holds plain text.
            await WriteStringInFile(localFolder, ReplyResultFileName, AesCryptography.Encrypt(jsonString));
        }

        private static async Task NotifyReply(StorageFolder localFolder)
        {
            //원래있던 파일의 변화가 없으면 Task가 실행되지 않기때문에 저장경로에 reply_trigger.txt의 변수값을 변화시킴
            await WriteStringInFile(localFolder, ReplyTriggerFileName, DateTime.Now.ToString());
        }

        private static async Task WriteStringInFile(StorageFolder folder, string fileName, string str)
        {
            // ReplaceExisting discards any earlier file and its content. The file is then looked
            // up again by name and opened for writing.
            await folder.CreateFileAsync(fileName, CreationCollisionOption.ReplaceExisting);
            StorageFile file = await folder.GetFileAsync(fileName);
            using (IRandomAccessStream streamWithContent = await file.OpenAsync(FileAccessMode.ReadWrite))
            {
                // The string is written as UTF-8 bytes with no byte order mark.
                byte[] b = System.Text.Encoding.UTF8.GetBytes(str);
                await streamWithContent.WriteAsync(b.AsBuffer());
                await streamWithContent.FlushAsync();
            }
        }
    }
}
