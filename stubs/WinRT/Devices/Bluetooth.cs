// Stand-in for Windows.Devices.Bluetooth: the selectors of Bluetooth devices, of which device
// enumeration finds none and FromIdAsync finds none (no device is paired), and RFCOMM services,
// which cannot be provided: the PC has no Bluetooth radio service.
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading.Tasks;
using Windows.Devices.Enumeration;
using Windows.Foundation;
using Windows.Networking;
using Windows.Networking.Sockets;

namespace Windows.Devices.Bluetooth
{
    public sealed class BluetoothDevice
    {
        private BluetoothDevice()
        {
        }

        public HostName HostName { get; }

        public DeviceInformation DeviceInformation { get; }

        public ulong BluetoothAddress { get; }

        public string Name { get; }

        public static string GetDeviceSelector()
        {
            return @"BluetoothDevice";
        }

        /// <summary>
        /// No Bluetooth device exists, so none is found for any id.
        /// </summary>
        public static IAsyncOperation<BluetoothDevice> FromIdAsync(string deviceId)
        {
            return AsyncInfo.Run(token => Task.FromResult<BluetoothDevice>(null));
        }
    }

    public sealed class BluetoothLEDevice
    {
        public static string GetDeviceSelectorFromPairingState(bool pairingState)
        {
            return @"BluetoothLEDevice";
        }
    }
}

namespace Windows.Devices.Bluetooth.Rfcomm
{
    public sealed class RfcommServiceId
    {
        private readonly Guid uuid;

        private RfcommServiceId(Guid uuid)
        {
            this.uuid = uuid;
        }

        public static RfcommServiceId FromUuid(Guid uuid)
        {
            return new RfcommServiceId(uuid);
        }

        public string AsString()
        {
            return uuid.ToString("B");
        }
    }

    public sealed class RfcommServiceProvider
    {
        private RfcommServiceProvider()
        {
        }

        public RfcommServiceId ServiceId { get; }

        /// <summary>
        /// Fails as on a PC without a Bluetooth radio: the device is not connected.
        /// </summary>
        public static IAsyncOperation<RfcommServiceProvider> CreateAsync(RfcommServiceId serviceId)
        {
            return AsyncInfo.Run(token => Task.FromException<RfcommServiceProvider>(new COMException("The device is not connected.", unchecked((int)0x8007048F))));
        }

        public void StartAdvertising(StreamSocketListener listener)
        {
        }

        public void StopAdvertising()
        {
        }
    }
}
