namespace Quavilor.Devices.Enums
{
    /// <summary>
    /// Holds the error code
    /// </summary>
    public enum DeviceManagerErrorCode
    {
        /// <summary>
        /// Error code with no value
        /// </summary>
        NoValue = -2,

        /// <summary>
        /// Error code with none value
        /// </summary>
        None = -1,

        /// <summary>
        /// This device is working properly.
        /// </summary>
        OK = 0,

        /// <summary>
        /// A device driver has been installed for this device, but the device has not yet been configured to use any dynamically assigned hardware resources.
        /// </summary>
        NotConfigured = 1,

        /// <summary>
        /// The driver for this device might be corrupted.
        /// </summary>
        Corrupted = 3,

        /// <summary>
        /// The IDs retrieved were determined to be invalid.
        /// </summary>
        InvalidDeviceIds = 9,

        /// <summary>
        /// This device cannot start; an updated driver may be needed.
        /// </summary>
        NeedUpgradeDriver = 10,

        /// <summary>
        /// This device cannot find enough free resources that it can use.
        /// </summary>
        NoFreeResources = 12,

        /// <summary>
        /// This device cannot work properly until the computer is restarted.
        /// </summary>
        NeedRestart = 14,

        /// <summary>
        /// Windows cannot identify all of the resources that are used by this device.
        /// </summary>
        ConfiguredPartly = 16,

        /// <summary>
        /// The drivers for this device must be reinstalled.
        /// </summary>
        NeedReinstallDriver = 18,

        /// <summary>
        /// The configuration information for this device is incomplete or damaged.
        /// </summary>
        DamagedConfiguration = 19,

        /// <summary>
        /// Windows is removing this device.
        /// </summary>
        RemovingDevice = 21,

        /// <summary>
        /// The user disabled this device via the device driver manager.
        /// </summary>
        DisabledByUser = 22,

        /// <summary>
        /// This device is not working properly because one or more of its drivers are not working properly.
        /// </summary>
        IncorrectlyInstalled = 24,

        /// <summary>
        /// No device driver files are installed for this device.
        /// </summary>
        DriverNotInstalled = 28,

        /// <summary>
        /// The device is disabled because the BIOS in this computer did not assign it any resources.
        /// </summary>
        DisabledByFirmware = 29,

        /// <summary>
        /// This device is not working properly because Microsoft Windows cannot load the drivers that are required for this device.
        /// </summary>
        DriverLoadFailed = 31,

        /// <summary>
        /// A driver service for this device has been disabled.
        /// </summary>
        DisabledByRegistry = 32,

        /// <summary>
        /// Windows cannot determine which resources are required for this device.
        /// </summary>
        DetermineResourcesFailed = 33,

        /// <summary>
        /// Windows cannot determine the settings for this device.
        /// </summary>
        DetermineSettingsFailed = 34,

        /// <summary>
        /// The system firmware does not include enough information to properly configure and use this device.
        /// </summary>
        NotIncludeEnoughInformation = 35,

        /// <summary>
        /// The device has requested additional PCI interrupts, which the bus driver could not satisfy. This might be a PCI or network adapter with the boot ROM enabled but without an operating system boot driver.
        /// </summary>
        RequestingPCIInterrupt = 36,

        /// <summary>
        /// Windows cannot initialize the device driver for this hardware.
        /// </summary>
        InitializeFailed = 37,

        /// <summary>
        /// An unsuccessful attempt was made to start a device using an instance of the driver that was in the process of being freed.
        /// </summary>
        DriverLoadFailedByPreviousInstance = 38,

        /// <summary>
        /// The drivers may be corrupted.
        /// </summary>
        DriverLoadFailedByCorrupted = 39,

        /// <summary>
        /// The registry information for this device's service is missing or invalid.
        /// </summary>
        InvalidRegistryValue = 40,

        /// <summary>
        /// Windows loaded the driver but cannot find the hardware device.
        /// </summary>
        FindFailed = 41,

        /// <summary>
        /// A duplicate device is already running in the system.
        /// </summary>
        DeviceDuplicated = 42,

        /// <summary>
        /// Windows has stopped this device because it has reported problems.
        /// </summary>
        ProblemsReported = 43,

        /// <summary>
        /// An application or service has shut down this hardware device.
        /// </summary>
        ShutDown = 44,

        /// <summary>
        /// This hardware device is not connected to the computer.
        /// </summary>
        NotConnected = 45,

        /// <summary>
        /// Windows cannot gain access to this device because the operating system is shutting down.
        /// </summary>
        System = 46,

        /// <summary>
        /// Windows cannot use this device because it has been prepared for safe removal.
        /// </summary>
        UsedSafeRemoval = 47,

        /// <summary>
        /// This driver cannot be loaded on this system. Contact your administrator.
        /// </summary>
        SoftwareBlocked = 48,

        /// <summary>
        /// The system's registry size limit has been exceeded. To fix this problem, remove unused files from your registry using "Tweak  UI" if you have it installed, or reduce your dynamically set maximum registry size. The device cannot start.
        /// </summary>
        TooLargeSystemHive = 49,

        /// <summary>
        /// Could not apply all the properties selected for this device.
        /// </summary>
        CannotApplyAllProperties = 50,

        /// <summary>
        /// The device cannot start because it is waiting for another device.
        /// </summary>
        WaitingOnAnotherDevice = 51,

        /// <summary>
        /// The driver for this device has been blocked from starting because there is some question about the digital signature on the driver package.
        /// </summary>
        DigitalSignatureVefifyFailed = 52,

        /// <summary>
        /// The device cannot start because it is already claimed by the debugger for use.
        /// </summary>
        ReservedByKernelDebugger = 53,

        /// <summary>
        /// Windows is re-enumerating the device and it will be available momentarily.
        /// </summary>
        UndergoingReset = 54,
    }
}
