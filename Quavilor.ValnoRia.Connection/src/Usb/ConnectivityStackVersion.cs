namespace Quavilor.ValnoRia.Connection.Usb
{
    /// <summary>
    /// Connectivity stack version of a USB device, as UsbConnection.GetConnectivityStackVersion
    /// returns it; None means the device has no stack.
    /// </summary>
    public static class ConnectivityStackVersion
    {
        public const int None = 0;
    }
}
