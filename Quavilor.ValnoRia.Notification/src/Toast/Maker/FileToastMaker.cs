/*
 * Builds the toast that reports the result of a file transfer. Its foreground launch args carry
 * the message's group and ID. The title key is chosen by direction (sending or receiving), by
 * outcome and by whether one file or several are involved. The body names the first file, or for
 * several files it formats a detail string with that name and the number of other files. Successes
 * take priority: when any file succeeded, only the successes are reported.
 */
using Quavilor.ValnoRia.Notification.Messages;
using Quavilor.Toast;
using Quavilor.ValnoRia.Notification.Data;

namespace Quavilor.ValnoRia.Notification.Toast.Maker
{
    public class FileToastMaker : ToastMaker<FileMessage>
    {
        private const string FileSentStringKey = "VALNORIA_FILE_SENT";
        private const string FilesSentStringKey = "VALNORIA_FILES_SENT";
        private const string FileSendingFailedStringKey = "VALNORIA_FILE_SENDING_FAILED";
        private const string FilesSendingFailedStringKey = "VALNORIA_FILES_SENDING_FAILED";

        private const string FileReceivedStringKey = "VALNORIA_FILE_RECEIVED";
        private const string FilesReceivedStringKey = "VALNORIA_FILES_RECEIVED";
        private const string FileReceivingFailedStringKey = "VALNORIA_FILE_RECEIVING_FAILED";
        private const string FilesReceivingFailedStringKey = "VALNORIA_FILES_RECEIVING_FAILED";

        private const string FilesResultDetailBodyStringKey = "VALNORIA_FILES_FAILED_DETAIL";

        public FileToastMaker(FileMessage message) : base(message)
        {

        }

        protected override void Initialize()
        {
            Toast.Duration = DurationOption.Long;
            Toast.LaunchType = ActivationTypeOption.Foreground;
            // The Tag and ID fields both carry Message.ID.
            Toast.LaunchArgs = string.Format("Category=FileTransfer;Group={0};Tag={1};ID={2}", Message.GetGroup(), Message.ID, Message.ID);

            // Both strings are empty when neither count is above zero.
            var (title, name) = GetToastTitleBody();

            Toast.TitleText = title;
            Toast.BodyStrings.Add(name);
        }

        private (string Title, string Name) GetToastTitleBody()
        {
            // For example, SucceedCount 2 and FailedCount 1 take this branch, and the failure is
            // not mentioned.
            if (Message.SucceedCount > 0)
            {
                return GetSucceedToastResult(GetSucceedFileToastTitle(), GetSucceedFilesToastTitle());
            }
            if (Message.FailedCount > 0)
            {
                return GetFailedToastResult(GetFailedFileToastTitle(), GetFailedFilesToastTitle());
            }
            return (string.Empty, string.Empty);
        }

        private string GetSucceedFileToastTitle()
        {
            if (Message.IsSending == false)
            {
                return FileReceivedStringKey;
            }
            return FileSentStringKey;
        }

        private string GetSucceedFilesToastTitle()
        {
            if (Message.IsSending == false)
            {
                return FilesReceivedStringKey;
            }
            return FilesSentStringKey;
        }

        private string GetFailedFileToastTitle()
        {
            if (Message.IsSending == false)
            {
                return FileReceivingFailedStringKey;
            }
            return FileSendingFailedStringKey;
        }

        private string GetFailedFilesToastTitle()
        {
            if (Message.IsSending == false)
            {
                return FilesReceivingFailedStringKey;
            }
            return FilesSendingFailedStringKey;
        }

        private (string Title, string Name) GetSucceedToastResult(string oneFileTitle, string multipleFilesTitle)
        {
            if (Message.SucceedCount == 1)
            {
                return GetOneFileTitleBody(oneFileTitle);
            }
            // The count passed is the number of files besides the first. For example, SucceedCount
            // 3 while sending gives the FilesSentStringKey title and the detail body formatted
            // with FileNames[0] and 2.
            return GetMultipleFilesTitleBody(multipleFilesTitle, Message.SucceedCount - 1);
        }

        private (string Title, string Name) GetFailedToastResult(string oneFileTitle, string multipleFilesTitle)
        {
            if (Message.FailedCount == 1)
            {
                return GetOneFileTitleBody(oneFileTitle);
            }
            return GetMultipleFilesTitleBody(multipleFilesTitle, Message.FailedCount - 1);
        }

        private (string Title, string Name) GetOneFileTitleBody(string titleKey)
        {
            // FileNames must hold at least one entry whenever a count is above zero.
            return (GetResourceString(titleKey), Message.FileNames[0]);
        }

        private (string Title, string Name) GetMultipleFilesTitleBody(string titleKey, int count)
        {
            // The detail resource string receives the first file name as format argument 0 and the
            // remaining count as argument 1.
            return (GetResourceString(titleKey), string.Format(GetResourceString(FilesResultDetailBodyStringKey), Message.FileNames[0], count));
        }

        protected override string GetIconSource()
        {
            return NotificationData.SharedContentsToastIconPath;
        }
    }
}
