/*
 * Shared contract for connection watchers: start and stop calls, plus events for added, updated
 * and removed connections, completed enumeration and stopping, each raised with the watcher as
 * sender.
 */
using Windows.Foundation;
using System.Runtime.CompilerServices;

namespace Quavilor.ValnoRia.Connection
{
    public interface IConnectionWatcher
    {
        event TypedEventHandler<IConnectionWatcher, ConnectionInformation> Added;
        event TypedEventHandler<IConnectionWatcher, ConnectionInformationUpdate> Updated;
        event TypedEventHandler<IConnectionWatcher, ConnectionInformationUpdate> Removed;
        event TypedEventHandler<IConnectionWatcher, object> Stopped;
        event TypedEventHandler<IConnectionWatcher, object> EnumerationCompleted;

        void StartWatcher();
        void StopWatcher();
    }
}
