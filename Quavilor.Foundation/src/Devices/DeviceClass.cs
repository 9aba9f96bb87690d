namespace Quavilor.Foundation.Devices
{
    /// <summary>
    /// Kind of device, sent as a number in discovery messages.
    /// </summary>
    public enum DeviceClass
    {
        PC = 3
    }
}
