/*
 * Searches for the phone announced by StartWiFiDirectConnection. A watcher lists association
 * endpoints and reports them to the handlers. The Added handler matches each device Id against the
 * stored MAC address and, on a match, stops the timeout and the watcher and calls ConnectAsync.
 * The watcher stops itself when enumeration completes, and Stopped restarts it while the timeout
 * timer is still set, so scanning repeats until a match or the 20 s timeout.
 */
using Quavilor.Foundation.Diagnostics;
using System;
using System.Threading.Tasks;

using Windows.Devices.Enumeration;
using Windows.Devices.WiFiDirect;

namespace Quavilor.ValnoRia.Notification.Connection
{
    public partial class WiFiDirectConnector
    {
        /// <summary>
        /// Start device watcher for get device information.
        /// </summary>
        private async Task StartDeviceWatcher()
        {
            LogManager.Instance.Write("(+)");

            // AssociationEndpoint selects nearby Wi-Fi Direct peers found by scanning.
            string deviceSelector = WiFiDirectDevice.GetDeviceSelector(WiFiDirectDeviceSelectorType.AssociationEndpoint);

            deviceWatcher = DeviceInformation.CreateWatcher(deviceSelector, new string[] { wiFiDirectInformationElements });

            deviceWatcher.Added += deviceWatcher_Added;
            deviceWatcher.Updated += deviceWatcher_Updated;
            deviceWatcher.Removed += deviceWatcher_Removed;
            deviceWatcher.Stopped += deviceWatcher_Stopped;
            deviceWatcher.EnumerationCompleted += deviceWatcher_EnumerationCompleted;
            deviceWatcher.Start();
            // Not awaited. It re-arms the 20000 ms timeout, and if no match arrives in time the
            // tick calls Deinitialize with InitializationFailed.
            StartTimeoutCheckingTimer(TimeoutCheckDelay);
        }

        private async void deviceWatcher_Added(DeviceWatcher sender, DeviceInformation args)
        {
            LogManager.Instance.WriteDeviceWatcherAdded(remoteDeviceMacAddress, args.Name, args.Id);

            await Task.Run(async () =>
            {
                // Only the Id is lowercased, so the stored MAC address must already be lowercase
                // to match. For example, an Id containing "aa:bb" matches "aa:bb" but not "AA:BB".
                if (!string.IsNullOrEmpty(remoteDeviceMacAddress) && args.Id.ToLower().Contains(remoteDeviceMacAddress))
                {
                    // The timeout stops before connecting so the 20 s timer cannot deinitialize a
                    // connection in progress. ConnectAsync uses its own 30 s token instead.
                    await StopTimeoutCheckingTimer();
                    // Clearing the address makes later Added events fail the empty check.
                    remoteDeviceMacAddress = string.Empty;
                    StopDeviceWatcher();
                    await ConnectAsync(args);
                }
            });
        }

        private void deviceWatcher_Updated(DeviceWatcher sender, DeviceInformationUpdate args)
        {
            LogManager.Instance.WriteDeviceId(args.Id);
        }

        private void deviceWatcher_Removed(DeviceWatcher sender, DeviceInformationUpdate args)
        {
            LogManager.Instance.Write("(+)");
        }

        private void deviceWatcher_Stopped(DeviceWatcher sender, object args)
        {
            LogManager.Instance.Write("(+)");
            // The timer is null once StopTimeoutCheckingTimer has run, so a stop after a match or
            // a teardown is not followed by a restart.
            if ((deviceWatcher != null) && (timeoutCheckingTimer != null))
            {
                deviceWatcher.Start();
            }
        }

        private async void deviceWatcher_EnumerationCompleted(DeviceWatcher sender, object args)
        {
            LogManager.Instance.Write("(+)");
            /// Stop watcher when enumeration is completed
            try
            {
                if (null != deviceWatcher)
                {
                    // Stopping raises Stopped, which restarts the watcher while the search is
                    // still timed.
                    deviceWatcher.Stop();
                }
            }
            catch (Exception e)
            {
                LogManager.Instance.Write("Exception : " + e);
            }
        }
    }
}
