/*
 * Wraps a platform DeviceWatcher built from a query string. It forwards the watcher's Stopped and
 * EnumerationCompleted events with itself as the sender. Added, Updated and Removed are raised
 * only through the protected On methods, so subclasses must translate platform device events into
 * these types. StartWatcher and StopWatcher run under a lock on the instance and log and swallow
 * exceptions. Once the initial enumeration completes, the watcher is asked to stop.
 */
using System;
using Quavilor.Foundation.Diagnostics;
using Windows.Devices.Enumeration;
using Windows.Foundation;


namespace Quavilor.ValnoRia.Connection
{
    public class DeviceWatcherBase : IConnectionWatcher
    {
        public event TypedEventHandler<IConnectionWatcher, ConnectionInformation> Added;
        public event TypedEventHandler<IConnectionWatcher, ConnectionInformationUpdate> Updated;
        public event TypedEventHandler<IConnectionWatcher, ConnectionInformationUpdate> Removed;
        public event TypedEventHandler<IConnectionWatcher, object> Stopped;
        public event TypedEventHandler<IConnectionWatcher, object> EnumerationCompleted;

        public DeviceWatcher DeviceWatcher { get; private set; }
        public string ConnectionDeviceQueryString { get; private set; }

        /// <summary>
        /// The watcher is created here but not started; StartWatcher must be called. Only Stopped
        /// and EnumerationCompleted are hooked, so device add, update and remove handlers must be
        /// attached by the subclass.
        /// </summary>
        protected DeviceWatcherBase(string connectionDeviceQueryString, string[] propertyKeys, DeviceInformationKind deviceInformationKind)
        {
            ConnectionDeviceQueryString = connectionDeviceQueryString;
            DeviceWatcher = CreateConnectionWatcher(connectionDeviceQueryString, propertyKeys, deviceInformationKind);
            DeviceWatcher.Stopped += DeviceWatcher_Stopped;
            DeviceWatcher.EnumerationCompleted += DeviceWatcher_EnumerationCompleted;
        }

        private DeviceWatcher CreateConnectionWatcher(string connectionDeviceQueryString, string[] propertyKeys, DeviceInformationKind deviceInformationKind)
        {
            LogManager.Instance.Write("(+)");
            return DeviceInformation.CreateWatcher(connectionDeviceQueryString, propertyKeys, deviceInformationKind);
        }

        public void StartWatcher()
        {
            LogManager.Instance.Write("In");

            try
            {
                lock (this)
                {
                    // Start is attempted from any status other than Started. If the platform
                    // rejects it for the current status, the exception is logged and the method
                    // returns normally, so callers cannot tell whether the watcher started.
                    if (DeviceWatcher != null && DeviceWatcher.Status != DeviceWatcherStatus.Started)
                    {
                        DeviceWatcher.Start();
                    }
                }
            }
            catch (Exception e)
            {
                LogManager.Instance.Write("Exception : " + e);
                return;
            }

            return;
        }

        public void StopWatcher()
        {
            LogManager.Instance.Write("In");
            try
            {
                lock (this)
                {
                    // Stop is attempted only from the Started or EnumerationCompleted status.
                    // Exceptions are logged and swallowed.
                    if (DeviceWatcher != null && (DeviceWatcher.Status == DeviceWatcherStatus.Started || DeviceWatcher.Status == DeviceWatcherStatus.EnumerationCompleted))
                    {
                        DeviceWatcher.Stop();
                    }
                }
            }
            catch (Exception e)
            {
                LogManager.Instance.Write("Exception : " + e);
            }

            return;
        }

        protected void OnAdded(IConnectionWatcher connectionWatcher, ConnectionInformation connectionInformation)
        {
            // Handlers run synchronously on the caller's thread, and an exception from a handler
            // propagates to the caller.
            Added?.Invoke(connectionWatcher, connectionInformation);
        }

        protected void OnUpdated(IConnectionWatcher connectionWatcher, ConnectionInformationUpdate connectionInformationUpdate)
        {
            Updated?.Invoke(connectionWatcher, connectionInformationUpdate);
        }

        protected void OnRemoved(IConnectionWatcher connectionWatcher, ConnectionInformationUpdate connectionInformationUpdate)
        {
            Removed?.Invoke(connectionWatcher, connectionInformationUpdate);
        }

        private void DeviceWatcher_Stopped(DeviceWatcher sender, object args)
        {
            LogManager.Instance.Write("In");
            // Forwards with this wrapper as the sender instead of the platform watcher, so
            // subscribers receive the IConnectionWatcher they registered with. The args are passed
            // through unchanged.
            Stopped?.Invoke(this, args);
        }

        private void DeviceWatcher_EnumerationCompleted(DeviceWatcher sender, object args)
        {
            LogManager.Instance.Write("In");
            // StopWatcher is requested before EnumerationCompleted is raised. It acts only if the
            // status is Started or EnumerationCompleted.
            StopWatcher();
            // Because the watcher was just asked to stop, a Stopped event normally follows this
            // one. Another round of enumeration needs a new StartWatcher call.
            EnumerationCompleted?.Invoke(this, args);
        }
    }
}
