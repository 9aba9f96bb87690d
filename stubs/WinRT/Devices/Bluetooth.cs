// Stand-in for Windows.Devices.Bluetooth: the selector of Bluetooth devices, of which device
// enumeration finds none.
namespace Windows.Devices.Bluetooth
{
    public sealed class BluetoothDevice
    {
        public static string GetDeviceSelector()
        {
            return @"BluetoothDevice";
        }
    }
}
