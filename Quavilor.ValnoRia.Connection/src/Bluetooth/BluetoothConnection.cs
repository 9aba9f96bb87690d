/*
 * Manages one Bluetooth RFCOMM service advertisement and one device search by address, shared
 * through a lazily created single instance. Advertising creates a service provider and a socket
 * listener bound to that provider's service id, and StopAdvertising tears both down together. The
 * device search starts a BluetoothWatcher and raises DeviceFound only for added devices whose hex
 * address equals the queried one. It raises EnumerationCompleted when the watcher finishes,
 * carrying the queried address. Static helpers look up device information by address and unpair a
 * paired Bluetooth LE device.
 */
using Quavilor.Devices.Bluetooth;
using Quavilor.Devices.Radios;
using Quavilor.Foundation.Diagnostics;
using System;
using System.Threading.Tasks;
using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.Rfcomm;
using Windows.Devices.Enumeration;
using Windows.Networking.Sockets;

namespace Quavilor.ValnoRia.Connection.Bluetooth
{
    public class BluetoothConnection
    {
        private RfcommServiceProvider rfcommProvider;
        private StreamSocketListener socketListener;
        /// <summary>
        /// Set by StartSpecificDeviceWatcher and compared, as uppercase hex without leading zeros,
        /// against each added device.
        /// </summary>
        private ulong QueringBluetoothAddress;

        /// <summary>
        /// Non-null only while a watcher started here is live; StopSpecificDeviceWatcher clears it
        /// so a later start builds a fresh watcher.
        /// </summary>
        private IConnectionWatcher bluetoothWatcher;

        private static BluetoothConnection instance;
        /// <summary>
        /// Built on first read, and every later read returns the same object, so advertising and
        /// watcher state is shared by all callers.
        /// </summary>
        public static BluetoothConnection Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new BluetoothConnection();
                }
                return instance;
            }
        }

        public event EventHandler<ConnectionInformation> DeviceFound;
        public event EventHandler<ConnectionInformation> EnumerationCompleted;

        /// <summary>
        /// Call this function when service need to advertise itself
        /// </summary>
        /// <param name="rfcommServiceId">The service ID needs to be advertised.</param>
        public async Task<StreamSocketListener> StartAdvertisingAsync(Guid rfcommServiceId)
        {
            try
            {
                LogManager.Instance.Write($"rfcommServiceId : {rfcommServiceId.ToString()}");

                // The provider must exist first, because the listener binds to the service id
                // string that the provider reports.
                this.rfcommProvider = await RfcommServiceProvider.CreateAsync(RfcommServiceId.FromUuid(rfcommServiceId));

                this.socketListener = new StreamSocketListener();
                // The listener accepts Bluetooth encryption without requiring authentication.
                await this.socketListener.BindServiceNameAsync(this.rfcommProvider.ServiceId.AsString(), Windows.Networking.Sockets.SocketProtectionLevel.BluetoothEncryptionAllowNullAuthentication);
                this.rfcommProvider.StartAdvertising(this.socketListener);
            }
            catch (Exception exception)
            {
                LogManager.Instance.Write($"Exception : {exception.Message}");
                // A failure at any step clears both fields, so the method returns null rather than
                // a partly built listener; the exception is logged, not rethrown.
                this.StopAdvertising();
            }

            return this.socketListener;
        }

        /// <summary>
        /// Call this function when service need to stop advertising
        /// </summary>
        public void StopAdvertising()
        {
            // Each field is checked on its own, so this works after a partial start (provider
            // made, listener not) and does nothing on a second call.
            if (this.rfcommProvider != null)
            {
                this.rfcommProvider.StopAdvertising();
                this.rfcommProvider = null;
            }

            if (this.socketListener != null)
            {
                this.socketListener.Dispose();
                this.socketListener = null;
            }
        }

        /// <summary>
        /// This function is used to discovery a specific device.
        /// </summary>
        /// <param name="bluetoothAddress"></param>
        public void StartSpecificDeviceWatcher(ulong bluetoothAddress)
        {
            LogManager.Instance.WriteBluetoothAddress(bluetoothAddress.ToString());
            try
            {
                // The address is stored even when a watcher is already live; in that case no new
                // watcher starts, and later Added events are matched against the new address.
                this.QueringBluetoothAddress = bluetoothAddress;

                if (bluetoothWatcher == null)
                {
                    bluetoothWatcher = BluetoothWatcher.CreateWatcher();

                    // Handlers are attached before the watcher starts, so events it raises once
                    // running reach this class.
                    bluetoothWatcher.Added += bluetoothWatcher_Added;
                    bluetoothWatcher.EnumerationCompleted += bluetoothWatcher_EnumerationCompleted;

                    bluetoothWatcher.StartWatcher();
                }
            }
            catch (Exception exception)
            {
                // Failures are only logged; if CreateWatcher threw, the field stays null and a
                // later call tries again.
                LogManager.Instance.Write($"Exception : {exception}");
            }
        }

        /// <summary>
        /// This function is used to Stop discoverying a specific device.
        /// </summary>
        public void StopSpecificDeviceWatcher()
        {
            LogManager.Instance.Write("In");
            if (bluetoothWatcher != null)
            {
                // Handlers are detached before stopping, so events from this watcher no longer
                // reach DeviceFound or EnumerationCompleted.
                bluetoothWatcher.Added -= bluetoothWatcher_Added;
                bluetoothWatcher.EnumerationCompleted -= bluetoothWatcher_EnumerationCompleted;

                bluetoothWatcher.StopWatcher();
                bluetoothWatcher = null;
            }
        }

        public static async Task<DeviceInformation> GetBluetoothDeviceInformation(ulong bluetoothAddress)
        {
            DeviceInformation devInformation = null;

            // Scans every device from the standard Bluetooth selector and returns the first whose
            // id yields the given address, or null when none does.
            var devicelist = await DeviceInformation.FindAllAsync(BluetoothDevice.GetDeviceSelector());
            foreach (var devInfo in devicelist)
            {
                var bAddress = BluetoothInformation.ExtractBluetoothAddressFromId(devInfo.Id);
                if (bAddress == bluetoothAddress)
                {
                    devInformation = devInfo;
                    break;
                }
            }

            return devInformation;
        }

        /// <summary>
        /// This function is used to ensure that Blutooth Radio is available in the platform.
        /// </summary>
        /// <returns></returns>
        public async Task<bool> EnsureBluetoothAvailable()
        {
            try
            {
                // Returns true if the radio is already on, or once the turn-on call completes;
                // returns false if there is no radio, if access is not allowed, or if any step
                // throws.
                if (await RadioController.IsBluetoothAvailable())
                {
                    // If it's alread on skip all the work
                    if (await RadioController.IsBluetoothOn())
                    {
                        return true;
                    }

                    if (await RadioController.IsRadioAccessAllowed())
                    {
                        await RadioController.TurnOnBluetooth();
                        return true;
                    }
                }
            }
            catch (Exception exception)
            {
                LogManager.Instance.Write($"Exception : {exception.Message}");
            }
            return false;
        }

        /// <summary>
        /// This function is used to unpair BT LE device with provided bluetooth LE device ID.
        /// </summary>
        /// <param name="bluetoothDeviceId"></param>
        public static async Task UnpairBleDeviceAsync(string bluetoothDeviceId)
        {
            LogManager.Instance.Write("(+)");

            // Find all BT-LE devices which are already paired
            var paired = await DeviceInformation.FindAllAsync(
                BluetoothLEDevice.GetDeviceSelectorFromPairingState(true),
                null, DeviceInformationKind.AssociationEndpoint);

            // Get bluetooth address from bluetooth device ID
            var pairedBluetoothAddress = BluetoothInformation.GetBluetoothAddressWithColonFromId(bluetoothDeviceId);

            LogManager.Instance.WriteBluetoothAddress(pairedBluetoothAddress.ToString());

            // Find paired BT LE device
            foreach (var deviceInformation in paired)
            {
                // Matching is a substring test for the colon form of the address inside the
                // endpoint id; only the first match is unpaired, and with no match nothing
                // changes.
                if (deviceInformation.Id.Contains(pairedBluetoothAddress))
                {
                    // Unpair the device
                    var result = await deviceInformation.Pairing.UnpairAsync();
                    LogManager.Instance.Write($"status = {result.Status.ToString()}");
                    break;
                }
            }
        }

        internal void bluetoothWatcher_Added(object sender, ConnectionInformation e)
        {
            LogManager.Instance.Write("(+)");

            if (e == null)
                return;

           // Example: a queried address 0x1A2B3C4D5E6F formats as "1A2B3C4D5E6F"; BluetoothWatcher
           // formats device addresses with the same "X" format, so leading zeros drop on both
           // sides.
           if (QueringBluetoothAddress.ToString("X") == e.RemoteAddress)
                DeviceFound?.Invoke(this, e);
        }

        internal void bluetoothWatcher_EnumerationCompleted(object sender, object e)
        {
            LogManager.Instance.Write("(+)");

            // The completion event has empty id and name but carries the queried address in hex,
            // so subscribers can tell which search ended.
            EnumerationCompleted?.Invoke(this, new ConnectionInformation(string.Empty,string.Empty,
                QueringBluetoothAddress.ToString("X"),ConnectionKind.Bluetooth, 0, 0));
        }
    }
}
