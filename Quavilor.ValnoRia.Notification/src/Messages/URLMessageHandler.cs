/*
 * Shows a toast for a URL transfer and persists the message as JSON in UrlTransfer_{ID}.txt
 * between processes. A handler built from an id holds only that ID, which locates the file.
 * LoadDataFromStorage then swaps in a message carrying the stored title and body, and Handle shows
 * it through the factory chosen for URLMessage.
 */
using System;
using System.Threading.Tasks;
using Quavilor.Data.Json;
using Quavilor.ValnoRia.Notification.Messages;
using Quavilor.ValnoRia.Notification.Toast;
using Quavilor.ValnoRia.Notification.Toast.Maker;
using Quavilor.ValnoRia.Version;

namespace Quavilor.ValnoRia.Notification.Messages
{
    public class URLMessageHandler : InterProcessMessageHandler<URLMessage>
    {
        public URLMessageHandler(String id) : base(id)
        {
            Message = new URLMessage.URLMessageBuilder()
                .SetID(id)
                .Build();
        }

        public URLMessageHandler(URLMessage Message) : base(Message)
        {
        }

        public async override Task Handle()
        {
            ToastMaker<URLMessage> toastMaker = ToastMakerFactory<URLMessage>.GetToastMaker(new URLToastMakerFactory(Message));
            toastMaker.Show();
            Toast = toastMaker.GetToast();
        }

        protected override String GetDataForSaving()
        {
            // The protocol version written here is never read back, because LoadMessage uses only
            // Title and Body.
            URLTransferInfo urlTransferInfo = new URLTransferInfo()
            {
                Title = Message.Title,
                Body = Message.Body,
                ProtocolVersion = NotificationVersion.Create().GetPCVersion()
            };

            return JsonDataSerializer.Serialize<URLTransferInfo>(urlTransferInfo);
        }

        protected override String GetTransferInfoFileName()
        {
            return $"UrlTransfer_{Message.ID}.txt";
        }

        protected override void LoadMessage(String str)
        {
            Message = new URLMessage.URLMessageBuilder()
                      .SetTransferInfo(JsonDataSerializer.Deserialize<URLTransferInfo>(str), Message.ID)
                      .Build();
        }
    }
}
