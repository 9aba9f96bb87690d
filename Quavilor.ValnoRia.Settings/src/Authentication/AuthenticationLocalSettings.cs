/*
 * Keeps authentication state in app local settings through LocalSettings: the authenticated device
 * and a connection-changing device as JSON strings, companion devices as an
 * ApplicationDataCompositeValue of per-device JSON keyed by DeviceId, and plain tick and version
 * numbers. The getters shown with try blocks log exceptions and fall back to null or an empty
 * list. Each companion-device read passes through UpdateAppCompanionDevices, which rebuilds every
 * entry and stamps the current PC version. A list still stored as one JSON string is rewritten
 * into composite form the first time it is read. The tick and protocol setters call
 * ValnoRiaSettings.SignalDataChanged after writing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Quavilor.Data.Json;
using Quavilor.Foundation.Diagnostics;
using Quavilor.Devices.Bluetooth;
using Quavilor.Storage;
using Quavilor.ValnoRia.Version;
using Windows.Storage;

namespace Quavilor.ValnoRia.Settings.Authentication
{
    public sealed class AuthenticationLocalSettings
    {
        /// <summary>
        /// The getter reads the key twice and deserializes on every access, so each call returns a
        /// new object, and malformed JSON or a non-string value is logged and yields null;
        /// assigning null writes null under the key.
        /// </summary>
        public static AuthenticatedDeviceInfo AuthenticatedDevice
        {
            get {
                try
                {
                    if(LocalSettings.GetLocalSettings("AuthenticatedDevice") != null)
                    {
                        return JsonDataSerializer.Deserialize<AuthenticatedDeviceInfo>((string)LocalSettings.GetLocalSettings("AuthenticatedDevice"));
                    }
                }
                catch (Exception ex)
                {
                    LogManager.Instance.Write("Exception : " + ex, "AuthenticatedDevice");
                }
                return null;
            }
            set
            {
                if (value != null)
                {
                    String jsonString = JsonDataSerializer.Serialize(value);
                    LocalSettings.SetLocalSettings("AuthenticatedDevice", jsonString);
                }
                else
                {
                    LocalSettings.SetLocalSettings("AuthenticatedDevice", null);
                }
            }
        }

        /// <summary>
        /// A missing or non-string value reads back as an empty string rather than null.
        /// </summary>
        public static string LastConnectedDeviceId
        {
            get {
                var ret = LocalSettings.GetLocalSettings("LastConnectedDeviceId") as string;
                return ret ?? string.Empty;
            }
            set { LocalSettings.SetLocalSettings("LastConnectedDeviceId", value); }
        }

        /// <summary>
        /// A missing value reads as 0; the setter writes before signalling, so the changed key is
        /// announced only once the new value is in place.
        /// </summary>
        public static long LaunchTicks
        {
            get { return (long)(LocalSettings.GetLocalSettings("LaunchTicks") ?? (long)0); }
            set {
                LocalSettings.SetLocalSettings("LaunchTicks", value);
                ValnoRiaSettings.SignalDataChanged("LaunchTicks");
            }
        }
        public static long SuspendingTicks
        {
            get { return (long)(LocalSettings.GetLocalSettings("SuspendingTicks") ?? (long)0); }
            set {
                LocalSettings.SetLocalSettings("SuspendingTicks", value);
                ValnoRiaSettings.SignalDataChanged("SuspendingTicks");
            }
        }

        
        /// <summary>
        /// Each get deserializes and converts the stored list afresh, so edits to the returned list
        /// are not saved until the list is assigned back through the setter.
        /// </summary>
        public static List<CompanionDeviceInfo> AppCompanionDevices
        {
            get { return GetAppCompanionDevices(); }
            set { SetAppCompanionDevices(value); }
        }

        /// <summary>
        /// The stored type picks the reader: a composite value is the current format, a string is
        /// the older whole-list JSON; any other type, a missing key or an exception gives an empty
        /// list.
        /// </summary>
        private static List<CompanionDeviceInfo> GetAppCompanionDevices()
        {
            var devices = new List<CompanionDeviceInfo>();
            try
            {
                object localSetting = LocalSettings.GetLocalSettings("AppCompanionDevices");

                if (localSetting == null)
                {
                    return devices;
                }

                if (localSetting is ApplicationDataCompositeValue)
                {
                    return GetAppCompanionDevicesFromComposite(localSetting);
                }
                else if (localSetting is string)
                {
                    return GetAppCompanionDevicesFromJsonString((String)localSetting);
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.Write("Exception : " + ex, "GetAppCompanionDevices");
            }

            return devices;
        }

        private static List<CompanionDeviceInfo> GetAppCompanionDevicesFromComposite(object appCompanionDevicesObject)
        {
            var devices = new List<CompanionDeviceInfo>();
            var appCompanionDevicesComposite = (ApplicationDataCompositeValue)appCompanionDevicesObject;
            foreach (var item in appCompanionDevicesComposite)
            {
                CompanionDeviceInfo device = JsonDataSerializer.Deserialize<CompanionDeviceInfo>((String)item.Value);
                devices.Add(device);
            }

            return UpdateAppCompanionDevices(devices);
        }

        private static List<CompanionDeviceInfo> GetAppCompanionDevicesFromJsonString(string appCompanionDevicesString)
        {
            LogManager.Instance.Write("(+)", "GetAppCompanionDevicesFromJsonString");
            List<CompanionDeviceInfo> devices = JsonDataSerializer.Deserialize<List<CompanionDeviceInfo>>(appCompanionDevicesString);
            SetAppCompanionDevices(devices); // Save AppCompanionDevices using ApplicationDataCompositeValue, not JsonString

            // The stored entries keep their deserialized values; the id and version conversion
            // below applies only to the returned list.
            return UpdateAppCompanionDevices(devices);
        }

        /// <summary>
        /// Each entry is rebuilt through the public constructor, so entries whose
        /// Configuration.Version is still 0 get their DeviceId derived from a numeric Bluetooth
        /// address; Settings carry over unless null, RemoteAddress does not, and each entry's
        /// version is then set from AuthenticationVersion.
        /// </summary>
        private static List<CompanionDeviceInfo> UpdateAppCompanionDevices(List<CompanionDeviceInfo> appCompanionDevices)
        {
            List<CompanionDeviceInfo> convertedAppCompanionDevices = new List<CompanionDeviceInfo>();
            foreach (CompanionDeviceInfo item in appCompanionDevices)
            {
                var device = new CompanionDeviceInfo(item.DeviceId, item.DeviceFriendlyName, item.Configuration, item.UsbId);

                // Copy existing settings
                device.Settings = (item.Settings != null) ? item.Settings : device.Settings;

                // Update Version of ConfigData
                FlowVersion flowVer = AuthenticationVersion.Create();
                // This must follow construction: the constructor reads the old Version to decide
                // whether to convert the id, and overwriting it first would skip that conversion.
                device.Configuration.Version = flowVer.GetPCVersion();
                convertedAppCompanionDevices.Add(device);
            }
            return convertedAppCompanionDevices;
        }

        /// <summary>
        /// A null list writes null under the key; otherwise each device is serialized under its
        /// DeviceId, so two devices sharing an id leave only the later one, and an empty list
        /// stores an empty composite that reads back empty.
        /// </summary>
        private static void SetAppCompanionDevices(List<CompanionDeviceInfo> appCompanionDevices)
        {
            if (appCompanionDevices == null)
            {
                LocalSettings.SetLocalSettings("AppCompanionDevices", null);
                return;
            }

            var appCompanionDevicesComposite = new ApplicationDataCompositeValue();
            foreach (CompanionDeviceInfo item in appCompanionDevices)
            {
                String jsonString = JsonDataSerializer.Serialize(item);
                appCompanionDevicesComposite[item.DeviceId] = jsonString;
            }

            LocalSettings.SetLocalSettings("AppCompanionDevices", appCompanionDevicesComposite);
        }

        /// <summary>
        /// Same JSON round-trip as AuthenticatedDevice: null on absence or error, and a null
        /// assignment writes null under the key.
        /// </summary>
        public static CompanionDeviceInfo ConnectionMethodChangingDevice
        {
            get {

                try
                {
                    if (LocalSettings.GetLocalSettings("ConnectionMethodChangingDevice") != null)
                    {
                        return JsonDataSerializer.Deserialize<CompanionDeviceInfo>((string)LocalSettings.GetLocalSettings("ConnectionMethodChangingDevice"));
                    }
                }
                catch (Exception ex)
                {
                    LogManager.Instance.Write("Exception : " + ex, "ConnectionMethodChangingDevice");
                }

                return null;
            }
            set {
                if (value != null)
                {
                    String jsonString = JsonDataSerializer.Serialize(value);
                    LocalSettings.SetLocalSettings("ConnectionMethodChangingDevice", jsonString);
                }
                else
                {
                    LocalSettings.SetLocalSettings("ConnectionMethodChangingDevice", null);
                }
            }
        }

        /// <summary>
        /// A missing value reads as 0; writes are signalled through ValnoRiaSettings like the tick
        /// values.
        /// </summary>
        public static int TargetAuthenticationProtocolVersion
        {
            get { return (int)(LocalSettings.GetLocalSettings("TargetAuthenticationProtocolVersion") ?? 0); }
            set {
                LocalSettings.SetLocalSettings("TargetAuthenticationProtocolVersion", value);
                ValnoRiaSettings.SignalDataChanged("TargetAuthenticationProtocolVersion");
            }
        }


        public static List<CompanionDeviceInfo> FindCompanionDevices()
        {
            List<CompanionDeviceInfo> devices = AppCompanionDevices;
            LogManager.Instance.Write("Device Count : " + devices.Count, "FindCompanionDevices");

            return devices;
        }

        public static CompanionDeviceInfo FindAuthenticatedCompanionDevice()
        {
            List<CompanionDeviceInfo> devices = FindCompanionDevices();
            if (devices == null)
            {
                return null;
            }

            // AuthenticatedDevice is read and deserialized again for every candidate; when none is
            // stored, each DeviceId is compared against null.
            return devices.FirstOrDefault(x => x.DeviceId == AuthenticatedDevice?.DeviceId);
        }

        public static String GetAuthenticatedCompanionDeviceName()
        {
            CompanionDeviceInfo authenticatedDevice = FindAuthenticatedCompanionDevice();
            if (authenticatedDevice == null)
            {
                return string.Empty;
            }

            return authenticatedDevice.DeviceFriendlyName;
        }

        public static bool HasRegisteredDevice()
        {
            return FindCompanionDevices().Any();
        }

        /// <summary>
        /// Each DeregisterDevice call reloads and rewrites the stored list, so n devices cost n
        /// reads and n writes; the loop walks its own earlier snapshot, so those removals do not
        /// disturb it.
        /// </summary>
        public static void DeregisterDevices()
        {
            LogManager.Instance.Write("In", "DeregisterDevices");
            List<CompanionDeviceInfo> devices = FindCompanionDevices();
            foreach (CompanionDeviceInfo item in devices)
            {
                DeregisterDevice(item);
            }
        }

        /// <summary>
        /// A fresh read is searched by DeviceId and only the first match is removed, then the rest
        /// is written back; nothing is written without a match, and a null device or any storage
        /// error is logged and swallowed.
        /// </summary>
        public static void DeregisterDevice(CompanionDeviceInfo device)
        {
            try
            {
                LogManager.Instance.Write("Device ID : " + device.DeviceId, "DeregisterDevice");

                List<CompanionDeviceInfo> devices = FindCompanionDevices();
                var targetDevice = devices.FirstOrDefault(x => x.DeviceId == device.DeviceId);
                if (targetDevice != null)
                {
                    devices.Remove(targetDevice);
                    // Writing back persists the converted entries, so ids and versions changed by
                    // UpdateAppCompanionDevices become permanent here.
                    AppCompanionDevices = devices;
                }

            }
            catch (Exception ex)
            {
                LogManager.Instance.Write("Exception : " + ex, "DeregisterDevice");
            }

        }
    }
}
