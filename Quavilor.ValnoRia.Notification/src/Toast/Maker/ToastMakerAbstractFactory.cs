/*
 * Base for factories that each produce a ToastMaker for one message type T.
 */
using Quavilor.ValnoRia.Notification.Messages;
using Quavilor.Toast;

namespace Quavilor.ValnoRia.Notification.Toast.Maker
{
    public abstract class ToastMakerAbstractFactory<T> where T : IInterProcessMessage
    {
        public abstract ToastMaker<T> Create();
    }
}
