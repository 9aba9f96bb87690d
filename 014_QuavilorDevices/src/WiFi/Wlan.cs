namespace Quavilor.Devices.WiFi
{
    /// <summary>
    /// Values passed to and read from the Wi-Fi interfaces of WlanClient.
    /// </summary>
    public static class Wlan
    {
        public enum WlanInterfaceState
        {
            NotReady,
            Connected,
            Disconnected,
        }

        public enum WlanProfileFlags
        {
            AllUser,
        }

        public enum WlanConnectionMode
        {
            Profile,
        }

        public enum Dot11BssType
        {
            Any,
        }

        public enum WlanReasonCode
        {
            Success,
        }

        /// <summary>
        /// State and profile of an interface's current connection.
        /// </summary>
        public struct WlanConnectionAttributes
        {
            public WlanInterfaceState isState;
            public string profileName;
        }
    }
}
