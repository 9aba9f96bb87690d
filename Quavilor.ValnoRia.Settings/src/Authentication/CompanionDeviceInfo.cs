/*
 * Holds one companion device's persisted data contract; RemoteAddress is excluded from
 * serialization, so it lives only in memory. The public constructor normalizes entries from the
 * older id format, and Copy duplicates an instance through the private constructor.
 */
using System;
using System.Runtime.Serialization;
using Quavilor.Devices.Bluetooth;

namespace Quavilor.ValnoRia.Settings.Authentication
{
    [DataContract]
    public sealed class CompanionDeviceInfo
    {
        [DataMember] public String DeviceId { get; set; }
        [DataMember] public string DeviceFriendlyName { get; set; }
        [DataMember] public ConfigData Configuration { get; set; }
        [IgnoreDataMember] public string RemoteAddress
        {
            get;
            set;
        }
        [DataMember] public string UsbId { get; set; }

        [DataMember] public CompanionDeviceSettings Settings { get; set; }

        private CompanionDeviceInfo()
        {

        }

        /// <summary>
        /// A Configuration.Version of 0 marks the older format, where deviceId is a decimal
        /// Bluetooth address: "123" is parsed into BluetoothAddress 123 and DeviceId is rebuilt
        /// from it, while an unparsable string leaves the address 0. configData must not be null,
        /// and Settings starts as a fresh default.
        /// </summary>
        public CompanionDeviceInfo(String deviceId, string deviceFriendlyName, ConfigData configData, String usbId)
        {
            Settings = new CompanionDeviceSettings();
            DeviceFriendlyName = deviceFriendlyName;
            Configuration = configData;
            UsbId = usbId;

            if (Configuration.Version == 0)
            {
                UInt64 longDeviceId;
                UInt64.TryParse(deviceId, out longDeviceId);

                Configuration.BluetoothAddress = longDeviceId;
                DeviceId = BluetoothInformation.GetDeviceIdFromBluetoothAddress(Configuration.BluetoothAddress);
            }
            else
            {
                DeviceId = deviceId;
            }
        }

        /// <summary>
        /// Settings are duplicated field by field, but Configuration is the same object as the
        /// source's, so changing its members affects both; RemoteAddress is not copied.
        /// </summary>
        public CompanionDeviceInfo Copy()
        {
            return new CompanionDeviceInfo()
            {
                DeviceId = this.DeviceId,
                DeviceFriendlyName = this.DeviceFriendlyName,
                Configuration = this.Configuration,
                UsbId = this.UsbId,
                Settings = new CompanionDeviceSettings()
                {
                    SmartViewRenderControlHeight = this.Settings.SmartViewRenderControlHeight,
                    SmartViewRenderControlWidth = this.Settings.SmartViewRenderControlWidth,
                    IsClipboardOn = this.Settings.IsClipboardOn
                }
            };
        }
    }
}
