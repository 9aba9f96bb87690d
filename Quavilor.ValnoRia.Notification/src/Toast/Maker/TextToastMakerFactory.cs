/*
 * Holds one text message and passes it to a new TextToastMaker on each Create call, so every call
 * returns a separate maker for the same message.
 */
using Quavilor.ValnoRia.Notification.Messages;
using Quavilor.Toast;

namespace Quavilor.ValnoRia.Notification.Toast.Maker
{
    public class TextToastMakerFactory : ToastMakerAbstractFactory<TextMessage>
    {
        private TextMessage message;

        public TextToastMakerFactory(TextMessage message)
        {
            this.message = message;
        }

        public override ToastMaker<TextMessage> Create()
        {
            return new TextToastMaker(message);
        }
    }
}
