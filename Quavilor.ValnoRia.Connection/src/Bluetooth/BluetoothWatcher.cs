/*
 * Watches Bluetooth association endpoints whose major class of device is 2, and turns each added
 * one into a ConnectionInformation with its id, name and hex address. Instances come only from
 * CreateWatcher. The base class holds the underlying DeviceWatcher, and update and removal
 * notifications are forwarded as ConnectionInformationUpdate objects.
 */
using Quavilor.Devices.Bluetooth;
using Quavilor.Foundation.Diagnostics;
using Windows.Devices.Enumeration;

namespace Quavilor.ValnoRia.Connection.Bluetooth
{
    public class BluetoothWatcher : DeviceWatcherBase
    {
        private const string ProtocolGuid = "{e0cbf06c-cd8b-4647-bb8a-263b43f0f974}";
        private const string ClassOfDeviceProperty = "System.Devices.Aep.Bluetooth.Cod.Major";

        /// <summary>
        /// Resolves to the protocol id test with the GUID above, joined by AND to a test that the
        /// major class property equals 2.
        /// </summary>
        private static readonly string BluetoothDeviceQueryString = "System.Devices.Aep.ProtocolId:=\"" + ProtocolGuid + "\" AND " +
            string.Format(ClassOfDeviceProperty + ":={0}", 2);

        /// <summary>
        /// Requests the major class property along with each result.
        /// </summary>
        private static string[] _propertyKeys = new[] {
            ClassOfDeviceProperty
        };

        private BluetoothWatcher() : base(BluetoothDeviceQueryString, _propertyKeys, DeviceInformationKind.AssociationEndpoint)
        {
            // Handlers are wired only if the base class created a watcher; without one, this
            // instance raises no events.
            if (DeviceWatcher != null)
            {
                DeviceWatcher.Added += DeviceWatcher_Added;
                DeviceWatcher.Updated += DeviceWatcher_Updated;
                DeviceWatcher.Removed += DeviceWatcher_Removed;
            }
        }

        public static IConnectionWatcher CreateWatcher()
        {
            return new BluetoothWatcher();
        }

        public ConnectionInformation GetConnectionInformation(DeviceInformation deviceInformation)
        {
            ConnectionInformation ci = null;

            try
            {
                var id = BluetoothInformation.GetDeviceIdFromBluetoothId(deviceInformation.Id);
                var name = deviceInformation.Name;
                // Uppercase hex with no leading zeros, the same form BluetoothConnection compares
                // against.
                var bdAddress = BluetoothInformation.ExtractBluetoothAddressFromId(deviceInformation.Id).ToString("X");

                ci = new ConnectionInformation(id, name, bdAddress, ConnectionKind.Bluetooth, 0, 0, deviceInformation);
            }
            catch (System.Exception ex)
            {
                // Logs the failure and returns null, and DeviceWatcher_Added then skips the
                // device.
                LogManager.Instance.WriteException(ex);
            }

            return ci;
        }

        private void DeviceWatcher_Added(DeviceWatcher sender, DeviceInformation args)
        {
            LogManager.Instance.WriteDeviceId(args.Id);

            var ci = GetConnectionInformation(args);
            if (ci != null)
                this.OnAdded(this, ci);
        }

        private void DeviceWatcher_Updated(DeviceWatcher sender, DeviceInformationUpdate args)
        {
            LogManager.Instance.WriteDeviceId(args.Id);
            this.OnUpdated(this, new ConnectionInformationUpdate(args.Id, ConnectionKind.Bluetooth, args));
        }

        private void DeviceWatcher_Removed(DeviceWatcher sender, DeviceInformationUpdate args)
        {
            LogManager.Instance.WriteDeviceId(args.Id);
            this.OnUpdated(this, new ConnectionInformationUpdate(args.Id, ConnectionKind.Bluetooth, args));
        }
    }
}
