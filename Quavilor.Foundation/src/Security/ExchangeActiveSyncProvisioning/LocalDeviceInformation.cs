using Windows.Security.ExchangeActiveSyncProvisioning;

namespace Quavilor.Security.ExchangeActiveSyncProvisioning
{
    /// <summary>
    /// The id and the name by which this PC presents itself to a phone.
    /// </summary>
    public static class LocalDeviceInformation
    {
        public static string GetLocalSystemId()
        {
            return new EasClientDeviceInformation().Id.ToString();
        }

        public static string GetLocalDeviceName()
        {
            return new EasClientDeviceInformation().FriendlyName;
        }
    }
}
