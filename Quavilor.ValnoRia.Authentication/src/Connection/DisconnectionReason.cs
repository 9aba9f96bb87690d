namespace Quavilor.ValnoRia.Authentication.Connection
{
    /// <summary>
    /// Disconnection reason
    /// </summary>
    public enum DisconnectionReason
    {
        /// <summary>
        /// Unknown Reason
        /// </summary>
        Unkown,

        /// <summary>
        /// Disconnected by Access denied
        /// </summary>
        AccessDenied,

        /// <summary>
        /// Can't find counterpart device.
        /// </summary>
        NoService,

        /// <summary>
        /// BluetoothConnection is failed
        /// </summary>
        ConnectException,

        /// <summary>
        /// Normal Disconnection
        /// </summary>
        NormalDisconnection,

        /// <summary>
        /// Bluetooth unpaired
        /// </summary>
        Unpaired,

        /// <summary>
        /// Not paired (Not work)
        /// </summary>
        NotPaired,

        /// <summary>
        /// Bluetooth pairing BLE fail
        /// </summary>
        PairingBleFailed
    }
}
