/*
 * Shows a toast for a text transfer and stores the message as JSON between processes. The id
 * constructor yields a message holding only its ID, which is enough for GetTransferInfoFileName. A
 * caller can then run LoadDataFromStorage to replace Message with the stored title and body, and
 * afterwards call Handle.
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
    public class TextMessageHandler : InterProcessMessageHandler<TextMessage>
    {
        public TextMessageHandler(String id) : base(id)
        {
            Message = new TextMessage.TextMessageBuilder()
                .SetID(id)
                .Build();
        }

        public TextMessageHandler(TextMessage Message) : base(Message)
        {
        }

        public async override Task Handle()
        {
            ToastMaker<TextMessage> toastMaker = ToastMakerFactory<TextMessage>.GetToastMaker(new TextToastMakerFactory(Message));
            toastMaker.Show();
            Toast = toastMaker.GetToast();
        }

        protected override String GetDataForSaving()
        {
            // ProtocolVersion is written with the PC version, but LoadMessage reads back only
            // Title and Body.
            TextTransferInfo textTransferInfo = new TextTransferInfo()
            {
                Title = Message.Title,
                Body = Message.Body,
                ProtocolVersion = NotificationVersion.Create().GetPCVersion()
            };

            return JsonDataSerializer.Serialize<TextTransferInfo>(textTransferInfo);
        }

        protected override String GetTransferInfoFileName()
        {
            // ID 42 gives TextTransfer_42.txt, so saving and loading must use the same ID.
            return $"TextTransfer_{Message.ID}.txt";
        }

        protected override void LoadMessage(String str)
        {
            Message = new TextMessage.TextMessageBuilder()
                      .SetTransferInfo(JsonDataSerializer.Deserialize<TextTransferInfo>(str), Message.ID)
                      .Build();
        }
    }
}
