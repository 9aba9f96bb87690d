namespace Quavilor.ValnoRia.Authentication.Protocol
{
    /// <summary>
    /// Status code
    /// </summary>
    public enum StatusCode
    {
        #region - Control -
        /// <summary>
        /// pin confirmed
        /// </summary>
        PinConfirmed = 0,
        /// <summary>
        /// pin canceled
        /// </summary>
        PinCanceled = 1,
        #endregion

        #region - Commton -
        /// <summary>
        /// Success
        /// </summary>
        Success = 0x00001C20,
        /// <summary>
        /// Unknown Error
        /// </summary>
        Unknown = 0x00001C21,
        /// <summary>
        /// Access denied
        /// </summary>
        AccessDenied = 0x00001C22,
        /// <summary>
        /// User is not enrolled
        /// </summary>
        UserNotEnrolled = 0x00001C23,
        /// <summary>
        /// Swipe only mode. do not use on modern device
        /// </summary>
        SimpleModeEnabled = 0x00001C24,
        /// <summary>
        /// Authentication is canceled
        /// </summary>
        UserCanceled = 0x00001C25,
        /// <summary>
        /// Command is not suported on modern device
        /// </summary>
        CmdNotSupported = 0x00001C26,
        /// <summary>
        /// DeviceNotSecured
        /// </summary>
        DeviceNotSecured = 0x00001C27,
        /// <summary>
        /// FingerNotRegistered
        /// </summary>
        FingerNotRegistered = 0x00001C28,
        /// <summary>
        /// 0x1C29 is 7209; the values from 0x1C20 to 0x1C26 match CompanionDeviceErrorCode from Ok
        /// through CmdNotSupported.
        /// </summary>
        MaximumDeviceRegistered = 0x00001C29
        #endregion
    }
}
