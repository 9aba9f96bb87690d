/*
 * Passes the work to the given factory's Create method, so the maker type depends only on which
 * concrete factory the caller supplies.
 */
using Quavilor.ValnoRia.Notification.Messages;

namespace Quavilor.ValnoRia.Notification.Toast.Maker
{
    public class ToastMakerFactory<T> where T : IInterProcessMessage
    {
        public static ToastMaker<T> GetToastMaker(ToastMakerAbstractFactory<T> factory)
        {
            return factory.Create();
        }
    }
}
