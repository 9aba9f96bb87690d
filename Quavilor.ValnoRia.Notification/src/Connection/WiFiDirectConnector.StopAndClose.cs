using Quavilor.Foundation.Diagnostics;
using Windows.Devices.Enumeration;

namespace Quavilor.ValnoRia.Notification.Connection
{
    public partial class WiFiDirectConnector
    {
        /// <summary>
        /// The handlers are removed before stopping, so this stop does not restart the watcher.
        /// </summary>
        private void StopDeviceWatcher()
        {
            LogManager.Instance.Write("(+)");

            if (null == deviceWatcher)
            {
                return;
            }

            deviceWatcher.Added -= deviceWatcher_Added;
            deviceWatcher.Updated -= deviceWatcher_Updated;
            deviceWatcher.Removed -= deviceWatcher_Removed;
            deviceWatcher.Stopped -= deviceWatcher_Stopped;
            deviceWatcher.EnumerationCompleted -= deviceWatcher_EnumerationCompleted;

            // A watcher can be stopped only while it is started or has completed its enumeration.
            if (DeviceWatcherStatus.Started == deviceWatcher.Status
                || DeviceWatcherStatus.EnumerationCompleted == deviceWatcher.Status)
            {
                deviceWatcher.Stop();
            }

            deviceWatcher = null;
        }

        /// <summary>
        /// IsConnected reads false while the device is being disposed.
        /// </summary>
        private void CloseWiFiDirectConnection()
        {
            LogManager.Instance.Write("(+)");

            if (null == wifiDirectDevice)
            {
                return;
            }

            isWiFiDirectDeviceDisposing = true;
            wifiDirectDevice.ConnectionStatusChanged -= OnWiFiDirectConnectionStatusChanged;
            wifiDirectDevice.Dispose();
            wifiDirectDevice = null;
            isWiFiDirectDeviceDisposing = false;
        }
    }
}
