/*
 * Handles a file-transfer message according to its success and failure counts. When both counts
 * are positive it does nothing. When exactly one is positive it shows a toast and keeps it for
 * GetToast. When neither is positive it persists the message through the base SaveDataToStorage.
 * The id constructor builds a message holding only its ID, which names the storage file, so
 * LoadDataFromStorage can read the file back and LoadMessage can rebuild the message from it.
 */
using System;
using System.Threading.Tasks;
using Quavilor.Data.Json;
using Quavilor.ValnoRia.Notification.Messages;
using Quavilor.ValnoRia.Notification.Toast;
using Quavilor.ValnoRia.Notification.Toast.Maker;

namespace Quavilor.ValnoRia.Notification.Messages
{
    public class FileMessageHandler : InterProcessMessageHandler<FileMessage>
    {
        public FileMessageHandler(String id) : base(id)
        {
            Message = new FileMessage.FileMessageBuilder()
                .SetID(id)
                .Build();
        }

        public FileMessageHandler(FileMessage Message) : base(Message)
        {
        }

        public async override Task Handle()
        {
            if (MessageHasSuccessAndFailureCount())
            {
                return;
            }

            // This branch is reached only when at most one count is positive: SucceedCount 0 with
            // FailedCount 4 shows a toast here, while counts of zero or below are treated as
            // absent.
            if (MessageHasSuccessOrFailureCount())
            {
                ToastMaker<FileMessage> toastMaker = ToastMakerFactory<FileMessage>.GetToastMaker(new FileToastMakerFactory(Message));
                toastMaker.Show();
                Toast = toastMaker.GetToast();
                return;
            }
            await SaveDataToStorage();
        }

        private Boolean MessageHasSuccessAndFailureCount()
        {
            return (Message.SucceedCount > 0) && (Message.FailedCount > 0);
        }

        private Boolean MessageHasSuccessOrFailureCount()
        {
            return (Message.SucceedCount > 0) || (Message.FailedCount > 0);
        }
      
        protected override String GetDataForSaving()
        {
            return JsonDataSerializer.Serialize<FileTransferInfo>(FileTransferInfo.FromFileMessage(Message));
        }

        protected override String GetTransferInfoFileName()
        {
            return $"FileTransfer_{Message.ID}.txt";
        }

        protected override void LoadMessage(String str)
        {
            Message = new FileMessage.FileMessageBuilder()
                      .SetTransferInfo(JsonDataSerializer.Deserialize<FileTransferInfo>(str), Message.ID)
                      .Build();
        }
    }
}
