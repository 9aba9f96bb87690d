/*
 * Holds one file message and passes it to a new FileToastMaker on each Create call, so every call
 * returns a separate maker for the same message.
 */
using Quavilor.ValnoRia.Notification.Messages;
using Quavilor.Toast;

namespace Quavilor.ValnoRia.Notification.Toast.Maker
{
    public class FileToastMakerFactory : ToastMakerAbstractFactory<FileMessage>
    {
        private FileMessage message;

        public FileToastMakerFactory(FileMessage message)
        {
            this.message = message;
        }

        public override ToastMaker<FileMessage> Create()
        {
            return new FileToastMaker(message);
        }
    }
}
