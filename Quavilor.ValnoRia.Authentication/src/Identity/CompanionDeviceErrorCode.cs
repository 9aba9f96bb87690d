using System.Runtime.Serialization;

namespace Quavilor.ValnoRia.Authentication.Identity
{
    /// <summary>
    /// CompanionDevice error code.
    /// </summary>
    [DataContract]
    public enum CompanionDeviceErrorCode
    {
        #region - Commton -

        /// <summary>
        /// Success
        /// </summary>
        [EnumMember]
        Success = 0,

        /// <summary>
        /// Failed to register DB
        /// </summary>
        [EnumMember]
        RegistrationFailed = 0x1001,

        /// <summary>
        /// Failed to finish register DB
        /// </summary>
        [EnumMember]
        FinishRegistrationFailed = 0x1002,

        /// <summary>
        /// Challenge data is not verified between mobile app and local service
        /// </summary>
        [EnumMember]
        ChallengeDataVerificationFailed = 0x1003,  // 4099

        /// <summary>
        /// Failed to confirm pin number
        /// </summary>
        [EnumMember]
        PinConfirmationCanceled = 0x1004,  // 4100

        /// <summary>
        /// Unregistration with unknown nonce for register
        /// </summary>
        [EnumMember]
        AbortRegistration = 0x1005,  // 4101

        /// <summary>
        /// Disabled by policy
        /// </summary>
        [EnumMember]
        DisabledByPolicy = 0x1006,  // 4102

        /// <summary>
        /// Pin canceled by user
        /// </summary>
        [EnumMember]
        PinCanceledByUser = 0x1007,  // 4103

        /// <summary>
        /// Pin setup required
        /// </summary>
        [EnumMember]
        PinSetupRequired = 0x1008,  // 4104

        /// <summary>
        /// Failed to encrypt
        /// </summary>
        [EnumMember]
        EncryptionFailed = 0x1009,  // 4105

        /// <summary>
        /// Starting registration is failed
        /// </summary>
        [EnumMember]
        StartRegistrationException = 0x100A,  // 4106

        /// <summary>
        /// Finishing registration is failed
        /// </summary>
        [EnumMember]
        FinishRegistrationException = 0x100B,  // 4107

        /// <summary>
        /// PIN internal error
        /// </summary>
        [EnumMember]
        PinInternalError = 0x100C,  // 4108

        /// <summary>
        /// PIN internal error - invalid parameter
        /// </summary>
        [EnumMember]
        PinInvalidParameter = 0x100D,  // 4109

        /// <summary>
        /// Response body is null
        /// </summary>
        [EnumMember]
        RegistrationResponseBodyIsNull = 0x100E,  // 4110

        /// <summary>
        /// The values from 0x1001 on run in sequence, and each trailing comment gives the decimal
        /// form, for example 0x100F is 4111.
        /// </summary>
        [EnumMember]
        EmptyTriggerInfo = 0x100F,  // 4111

        [EnumMember]
        DeviceNotSecured = 0x1010,  // 4112

        [EnumMember]
        MaximumDeviceRegistered = 0x1011,  // 4113

        [EnumMember]
        StartRegistrationFailed = 0x1012,  // 4114

        /// <summary>
        /// Service检查注册是否成功
        /// </summary>
        [EnumMember]
        VerifyEnrollmentFailed = 0x1B01,  // 6913

        [EnumMember]
        VerifyFeatureSetFailed = 0x1B02,  // 6914
        #endregion

        #region - Phone Common -
        /// <summary>
        /// Success
        /// </summary>
        [EnumMember]
        Ok = 7200,

        /// <summary>
        /// Unknown Error
        /// </summary>
        [EnumMember]
        UnknownError = 7201,

        /// <summary>
        /// Access denied
        /// </summary>
        [EnumMember]
        AccessDenied = 7202,

        /// <summary>
        /// The values 7200 to 7206 line up with StatusCode Success through CmdNotSupported, 0x1C20
        /// to 0x1C26.
        /// </summary>
        [EnumMember]
        UserNotEnrolled = 7203,

        /// <summary>
        /// Simple mode is enabled
        /// </summary>
        [EnumMember]
        SimpleModeEnabled = 7204,

        /// <summary>
        /// FP is canceled by user
        /// </summary>
        [EnumMember]
        UserCanceled = 7205,

        /// <summary>
        /// Cmd not supported(Handhel devices cannot provide each other's authentication)
        /// </summary>
        [EnumMember]
        CmdNotSupported = 7206,
        #endregion

        #region - Watch Common -
        /// <summary>
        /// Authentication failed
        /// </summary>
        [EnumMember]
        AuthenticationFailed = 8193,

        /// <summary>
        /// Nonce is expired
        /// </summary>
        [EnumMember]
        NonceExpired = 8194,

        /// <summary>
        /// Device is deleted
        /// </summary>
        [EnumMember]
        DeviceDeleted = 8195,

        /// <summary>
        /// Not found registered phone device for watch
        /// </summary>
        [EnumMember]
        NoRegisteredDevice = 8196,

        /// <summary>
        /// Invalid HMAC
        /// </summary>
        [EnumMember]
        HmacInvalid = 8197,

        /// <summary>
        /// Failed to decrypt
        /// </summary>
        [EnumMember]
        DecryptionFailed = 8198,

        /// <summary>
        /// Watch receive the auth request data from the wrong device
        /// </summary>
        [EnumMember]
        RequestWrongDevice = 8199,

        /// <summary>
        /// Mobile open the wrong usb(Secure/Flow)
        /// </summary>
        [EnumMember]
        WrongUsbOpened = 8200,
        #endregion

        #region - Connectivity -
        /// <summary>
        /// Null message
        /// </summary>
        [EnumMember]
        SendPacketIsNull = 12289,

        /// <summary>
        /// Disconnected
        /// </summary>
        [EnumMember]
        Disconnected = 12290,

        /// <summary>
        /// Connection failed
        /// </summary>
        [EnumMember]
        BluetoothException = 12291,

        /// <summary>
        /// The Bluetooth codes 12292 to 12294 sit beside the DisconnectionReason members
        /// AccessDenied, Unpaired and NotPaired.
        /// </summary>
        [EnumMember]
        BluetoothAccessDenied = 12292,

        [EnumMember]
        BluetoothUnpaired = 12293,


        /// <summary>
        /// The type is a DataContract, so these numbers are serialized; changing an existing value
        /// breaks data shared with other parties.
        /// </summary>
        [EnumMember]
        BluetoothNotPaired = 12294,

        /// <summary>
        /// Enumerating service is failed
        /// </summary>
        [EnumMember]
        DnssdEnumerationFailed = 16385,
        #endregion

        #region - Authentication -
        /// <summary>
        /// Unknown Error
        /// </summary>
        [EnumMember]
        Unknown = 36865,

        /// <summary>
        /// 36866 is 0x9002, in the same range as Unknown at 0x9001.
        /// </summary>
        [EnumMember]
        ScreenSaverIsRunning = 36866,

        [EnumMember]
        ToBeDeletedOnPeer = 36867,

        [EnumMember]
        RemovedOnPeer = 36868,
        #endregion
    }
}
