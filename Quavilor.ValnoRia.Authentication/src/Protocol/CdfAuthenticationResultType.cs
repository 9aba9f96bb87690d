namespace Quavilor.ValnoRia.Authentication.Protocol
{
    /// <summary>
    /// CDF authentication result type
    /// </summary>
    public enum CdfAuthenticationResultType : uint
    {
        /// <summary>
        /// Success
        /// </summary>
        OK = 0x00000000,
        /// <summary>
        /// Unknown Error
        /// </summary>
        CDF_AUTH_ERRORCODE_UNKNOWN = 0x80004001,
        /// <summary>
        /// Authentication is canceled
        /// current.mobile.cancel.api.message
        /// </summary>
        CDF_AUTH_ERRORCODE_CANCELED = 0x80004002,
        /// <summary>
        /// Fingerprint authentication timeout error
        /// </summary>
        CDF_AUTH_ERRORCODE_TIMEOUT = 0x80004003,
        /// <summary>
        /// CDF authentication is failed because the HMAC is invalid.
        /// </summary>
        CDF_AUTH_ERRORCODE_HMAC_INVALID = 0x80004004,
        /// <summary>
        /// CDF authentication is failed because of bio credential error.
        /// </summary>
        CDF_AUTH_ERRORCODE_CREDENTIAL_FAILED = 0x80004005,
        /// <summary>
        /// CDF authentication is failed because the target wearable device is not registered(deleted)
        /// </summary>
        CDF_AUTH_ERRORCODE_DEVICE_DELETED = 0x80004006,
        /// <summary>
        /// The enum is backed by uint, because error values at 0x80000000 and above do not fit in a
        /// signed int.
        /// </summary>
        CDF_AUTH_ERRORCODE_DEVICE_NOT_SECURED = 0x80004007,
        CDF_AUTH_ERRORCODE_SENSOR_FAILED = 0x80004008
    }
}
