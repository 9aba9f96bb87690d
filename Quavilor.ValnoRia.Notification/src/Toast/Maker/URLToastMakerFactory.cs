/*
 * Holds one URL message and passes it to a new URLToastMaker on each Create call, so every call
 * returns a separate maker for the same message.
 */
using Quavilor.ValnoRia.Notification.Messages;
using Quavilor.Toast;

namespace Quavilor.ValnoRia.Notification.Toast.Maker
{
    public class URLToastMakerFactory : ToastMakerAbstractFactory<URLMessage>
    {
        private URLMessage message;

        public URLToastMakerFactory(URLMessage message)
        {
            this.message = message;
        }

        public override ToastMaker<URLMessage> Create()
        {
            return new URLToastMaker(message);
        }
    }
}
