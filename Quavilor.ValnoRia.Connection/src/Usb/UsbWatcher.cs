/*
 * Finds USB device interfaces that match a fixed vendor and product filter, turns each into a
 * ConnectionInformation and reports them to subscribers through the Added and Removed events.
 * StartWatcher runs one scan at once and then one every 3 seconds on a thread-pool timer. Each
 * scan calls GetUsbDevices, which rebuilds a static shared list: for every enabled interface it
 * looks up the matching device nodes and links them to it through their Parent property.
 * FindUsbDevices then compares that list with this instance's addedDevices to decide which events
 * to raise. A static flag keeps scans from overlapping, across all instances.
 */
using Quavilor.Foundation.Diagnostics;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading;
using System.Threading.Tasks;
using Windows.Devices.Enumeration;
using Windows.Foundation;
using Windows.System.Threading;

namespace Quavilor.ValnoRia.Connection.Usb
{
    public sealed class UsbWatcher : IConnectionWatcher
    {
        public event TypedEventHandler<IConnectionWatcher, ConnectionInformation> Added;
        public event TypedEventHandler<IConnectionWatcher, ConnectionInformationUpdate> Updated;
        public event TypedEventHandler<IConnectionWatcher, ConnectionInformationUpdate> Removed;
        public event TypedEventHandler<IConnectionWatcher, object> Stopped;
        public event TypedEventHandler<IConnectionWatcher, object> EnumerationCompleted;

        private const string Vid = "04E8";
        private const string Pid = "6860";

        private const string DeviceInstanceIdKey = "System.Devices.DeviceInstanceId";
        private const string ParentInstanceIdKey = "System.Devices.Parent";

        public const string CompatibleIdsProperty = "System.Devices.CompatibleIds";
        public static string DeviceHasProblemProperty = "System.Devices.DeviceHasProblem";
        public const string ParentProperty = "System.Devices.Parent";

        // Filter by USB\VID_04E8&PID_6860 device interface class and is present in the system
        private static readonly string ConnectedUsbInterfaceAqsFilter =
            "System.Devices.DeviceInstanceId:~<\"USB\\VID_04E8&PID_6860\\\" AND " +
            "System.Devices.InterfaceEnabled:=System.StructuredQueryType.Boolean#True";

        // Filter by USB\VID_04E8&PID_6860 Enumerator parent driver
        private static readonly string UsbDeviceAqsFilter =
            "System.Devices.DeviceInstanceId:~<\"USB\\VID_04E8&PID_6860&\"";

        /// <summary>
        /// Periodic scan timer; it is null whenever the watcher is not running.
        /// </summary>
        private ThreadPoolTimer searchingTimer = null;
        /// <summary>
        /// Devices this instance has reported and not yet removed. It stays null until StartWatcher
        /// runs, and while it is null scans still run but raise no events.
        /// </summary>
        private List<ConnectionInformation> addedDevices = null;

        /// <summary>
        /// Static and shared by every caller; each GetUsbDevices call clears and refills this same
        /// object and returns it, so a list a caller holds changes on the next scan.
        /// </summary>
        private static List<ConnectionInformation> connectedDevices = new List<ConnectionInformation>();

        /// <summary>
        /// Holds 1 while a scan runs and 0 otherwise; because it is static, only one scan runs at a
        /// time across all instances.
        /// </summary>
        private static int findingDevices = 0;

        public UsbWatcher()
        {
        }

        public static IConnectionWatcher CreateWatcher()
        {
            return new UsbWatcher();
        }

        /// <summary>
        /// Starting again replaces addedDevices with an empty list, so devices already reported are
        /// raised through Added again and get no Removed for the old list.
        /// </summary>
        public void StartWatcher()
        {
            LogManager.Instance.Write("(+)");

            try
            {
                addedDevices = new List<ConnectionInformation>();
                // Being async void, this returns at its first await, so the timer can start while
                // the first scan still runs; ticks in that time hit the busy flag and return.
                FindUsbDevices();

                // Cancels any timer left from an earlier start, so a restart does not leave two
                // timers scanning.
                StopWatcher();
                searchingTimer = ThreadPoolTimer.CreatePeriodicTimer(c =>
                {
                    FindUsbDevices();
                }, TimeSpan.FromSeconds(3));
            }
            catch (Exception e)
            {
                LogManager.Instance.Write("Exception : " + e);
            }
        }

        /// <summary>
        /// Does nothing when no timer exists, and it leaves addedDevices as it is.
        /// </summary>
        public void StopWatcher()
        {
            try
            {
                if (searchingTimer != null)
                {
                    searchingTimer.Cancel();
                    searchingTimer = null;
                }
            }
            catch (Exception e)
            {
                LogManager.Instance.Write("Exception : " + e);
            }
        }

        /// <summary>
        /// Runs once at start and then every 3 seconds on a thread-pool timer; a pass that starts
        /// while an earlier one is still running is skipped. Being async void, an exception thrown
        /// here is not returned to the caller.
        /// </summary>
        private async void FindUsbDevices()
        {
            // Sets the flag to 1 only if it was 0; a nonzero old value means another scan is
            // running, so this pass is skipped.
            if (Interlocked.CompareExchange(ref findingDevices, 1, 0) != 0)
                return;

            try
            {
                // GetUsbDevices catches its own exceptions and returns the shared list as filled
                // so far, which may be partial or empty.
                var devices = await GetUsbDevices();

                if (addedDevices != null)
                {
                    foreach (var device in devices)
                    {
                        // Devices are matched by DeviceId, so a device seen again is not stored
                        // twice.
                        if (addedDevices.Any(x => x.DeviceId == device.DeviceId) == false)
                            addedDevices.Add(device);

                        // Raised for every device found on every pass, including devices already
                        // reported, so subscribers get repeats every 3 seconds.
                        Added?.Invoke(this, device);
                    }

                    // Walks backward so RemoveAt does not shift entries not yet visited: with 3
                    // entries, removing index 2 leaves indexes 0 and 1 where they were.
                    for (var i = addedDevices.Count - 1; i >= 0; i--)
                    {
                        if (devices.Any(x => x.DeviceId == addedDevices[i].DeviceId) == false)
                        {
                            // A device missing from this scan, including a scan cut short by an
                            // exception, is reported as removed with only its id and kind.
                            Removed?.Invoke(this, new ConnectionInformationUpdate(addedDevices[i].DeviceId, ConnectionKind.Usb, null));
                            addedDevices.RemoveAt(i);
                        }
                    }
                }
            }
            finally
            {
                // Runs even when the scan throws, so later timer ticks are not blocked for good.
                Interlocked.Exchange(ref findingDevices, 0);
            }
        }

        public static async Task<List<ConnectionInformation>> GetUsbDevices()
        {
            try
            {
                // Cleared first, so the result holds only what this call finds.
                connectedDevices.Clear();
                var connectedDevicesCollection = await GetConnectedUsbInterfaceCollectionAsync();
                if (connectedDevicesCollection == null)
                    return connectedDevices;

                LogManager.Instance.Write($"connectedDeviceCollection.Count : {connectedDevicesCollection.Count}");

                foreach (var device in connectedDevicesCollection)
                {
                    await AddConnectedDeviceAsync(device);
                }
            }
            catch (Exception e)
            {
                LogManager.Instance.WriteException(e);
            }
            return connectedDevices;
        }

        private static async Task<DeviceInformationCollection> GetConnectedUsbInterfaceCollectionAsync()
        {
            // Find all USB\VID_04E8&PID_6860 device interface class and is present in the system
            var connectedDeviceCollection = await DeviceInformation.FindAllAsync(ConnectedUsbInterfaceAqsFilter, null, DeviceInformationKind.DeviceInterface);

            return connectedDeviceCollection;
        }

        internal static async Task<DeviceInformationCollection> GetUsbDeviceCollectionAsync()
        {
            // Find all USB\VID_04E8&PID_6860 Enumerator parent driver
            string[] requestedProperties = { CompatibleIdsProperty, DeviceHasProblemProperty, ParentProperty };
            // Asks for these three properties so that FindAllAsync fills them in on each result;
            // the Parent value is what links a device node to its interface.
            var collection = await DeviceInformation.FindAllAsync(UsbDeviceAqsFilter, requestedProperties, DeviceInformationKind.Device);

            return collection;
        }

        private static async Task AddConnectedDeviceAsync(DeviceInformation device)
        {
            var instanceId = GetDeviceInstanceId(device);
            // Checks both the instance id and the interface Id, because the child path keys an
            // entry by instance id and the parent path by device.Id.
            if (connectedDevices.Any(x => x.DeviceId == instanceId || x.DeviceId == device.Id) == false)
            {
                var connectionInformation = await GetConnectionInformation(device);
                if (connectionInformation != null)
                    connectedDevices.Add(connectionInformation);
            }
        }

        private static string GetDeviceInstanceId(DeviceInformation device)
        {
            // A missing key gives an empty string, and a value that is not a string gives null.
            if (device.Properties.TryGetValue(DeviceInstanceIdKey, out object value))
                return value as string;

            return string.Empty;
        }

        private static string GetParentInstanceId(DeviceInformation device)
        {
            if (device.Properties.TryGetValue(ParentInstanceIdKey, out object value))
                return value as string;

            return string.Empty;
        }

        private static async Task<ConnectionInformation> GetConnectionInformation(DeviceInformation parentDevice)
        {
            LogManager.Instance.Write("(+)");

            try
            {
                // Queries every matching device node again for each interface. If there are any,
                // only the child path is used, and a null from it is not followed by the parent
                // path.
                var devices = await GetUsbDeviceCollectionAsync();
                if (devices.Any())
                {
                    return GetConnectionInformationFromChildDevices(parentDevice, devices);
                }
                else
                {
                    return GetConnectionInformationFromParentDevice(parentDevice);
                }
            }
            catch (Exception e)
            {
                LogManager.Instance.WriteException(e);
            }

            return null;
        }

        private static ConnectionInformation GetConnectionInformationFromChildDevices(DeviceInformation parentDevice, DeviceInformationCollection devices)
        {
            var name = string.Empty;
            DeviceInformation connectedDebugDevice = null;
            var instanceId = GetDeviceInstanceId(parentDevice);
            foreach (var device in devices)
            {
                var parentId = GetParentInstanceId(device);
                // A node counts as a child when its Parent property equals this interface's device
                // instance id.
                if (instanceId == parentId)
                {
                    // An MTP child gives the name and a child with a connectivity stack version
                    // gives the debug device; children can come in any order.
                    if (UsbConnection.Instance.IsMtpDevice(device))
                    {
                        name = device.Name;
                    }
                    else if (UsbConnection.Instance.GetConnectivityStackVersion(device) != ConnectivityStackVersion.None)
                    {
                        connectedDebugDevice = device;
                    }

                    // Returns as soon as both have been seen, so later children are not looked at.
                    if (string.IsNullOrEmpty(name) == false && connectedDebugDevice != null)
                    {
                        // The address and the two port numbers are fixed values, the same as in
                        // the parent path.
                        return new ConnectionInformation(instanceId, name, "127.0.0.1", ConnectionKind.Usb, 45921, 45922, connectedDebugDevice);
                    }
                }
            }

            // When no child gives both a name and a debug device, AddConnectedDeviceAsync skips
            // this interface.
            return null;
        }

        private static ConnectionInformation GetConnectionInformationFromParentDevice(DeviceInformation parentDevice)
        {
            // Used when no device node matched the filter; the interface serves as its own debug
            // device and is keyed by its Id.
            return new ConnectionInformation(parentDevice.Id, parentDevice.Name, "127.0.0.1", ConnectionKind.Usb, 45921, 45922, parentDevice);
        }
    }
}
