/*
 * Classifies Windows DeviceInformation entries for the USB link: driver health, MTP support,
 * whether a parent is present, and which connectivity stack version the first compatible ID calls
 * for. It also turns a device interface path into an instance ID. UsbDeviceConnectedEventArgs
 * carries a notification's category, type and raw parameter. UsbConnection keeps no state of its
 * own besides its lazily created instance.
 */
using System;
using System.Linq;
using Windows.Devices.Enumeration;
using Quavilor.Foundation.Diagnostics;


namespace Quavilor.ValnoRia.Connection.Usb
{
    public sealed class UsbDeviceConnectedEventArgs
    {
        public CONN_NOTI_CATEGORY Category { get; private set; }
        public CONN_NOTI_TYPE Type { get; private set; }
        public IntPtr Param { get; private set; }

        public UsbDeviceConnectedEventArgs(CONN_NOTI_CATEGORY category, CONN_NOTI_TYPE type, IntPtr param)
        {
            Category = category;
            Type = type;
            Param = param;
        }
    }

    public sealed class UsbConnection
    {
        private const string COMPATIBLE_ID_MTP = "MS_COMP_MTP";
        private const string COMPATIBLE_ID_CLASS_FF = "Class_ff";
        private const string COMPATIBLE_ID_SUBCLASS_40 = "SubClass_40";
        private const string COMPATIBLE_ID_PORT_01 = "Port_01";
        private const int CONNECTIVITY_STACK_VERSION_UNKNOWN = 0;
        private const int CONNECTIVITY_STACK_VERSION_1 = 1;
        private const int CONNECTIVITY_STACK_VERSION_2 = 2;

        private static UsbConnection instance;
        public static UsbConnection Instance
        {
            get
            {
                if(instance == null)
                {
                    instance = new UsbConnection();
                }

                return instance;
            }
        }

        /// <summary>
        /// True only when the problem property exists and is false; a missing property counts as
        /// unavailable.
        /// </summary>
        public bool IsDriverAvailable(DeviceInformation device)
        {
            if (device == null)
                return false;

            if (device.Properties == null)
                return false;

            object value;
            if (device.Properties.TryGetValue(UsbWatcher.DeviceHasProblemProperty, out value) && (bool)value == false)
            {
                return true;
            }

            return false;
        }

        public bool IsUsbConnectionSupported(DeviceInformation device)
        {
            if (device == null)
                return false;

            var usbVersion = GetConnectivityStackVersion(device);
            if (usbVersion != CONNECTIVITY_STACK_VERSION_UNKNOWN)
                return true;
            
            return false;
        }

        /// <summary>
        /// Looks at the first compatible ID only; a device whose MTP ID is listed later is not
        /// reported as MTP.
        /// </summary>
        public bool IsMtpDevice(DeviceInformation device)
        {
            if (device == null)
                return false;

            object compatibleIds;
            if (device.Properties.TryGetValue("System.Devices.CompatibleIds", out compatibleIds))
            {
                string[] ids = compatibleIds as string[];
                if (ids == null)
                    return false;

                if (ids[0].Contains(COMPATIBLE_ID_MTP))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// True when the device reports a non-null parent ID.
        /// </summary>
        public bool IsPossibleCheckUsbCapability(DeviceInformation device)
        {
            if (device == null)
                return false;

            object parentId;
            if (device.Properties.TryGetValue("System.Devices.Parent", out parentId))
            {
                if(parentId != null)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// The first compatible ID must contain both Class_ff and SubClass_40 (case-sensitive
        /// Contains). Port_01 then selects version 1, otherwise version 2. Example:
        /// USB\Class_ff&amp;SubClass_40&amp;Port_01 gives 1, USB\Class_ff&amp;SubClass_40 gives 2,
        /// and anything else gives 0.
        /// </summary>
        public int GetConnectivityStackVersion(DeviceInformation device)
        {
            if (device == null)
                return CONNECTIVITY_STACK_VERSION_UNKNOWN;

            object compatibleIds;
            if (device.Properties.TryGetValue("System.Devices.CompatibleIds", out compatibleIds))
            {
                string[] ids = compatibleIds as string[];
                if (ids == null)
                    return CONNECTIVITY_STACK_VERSION_UNKNOWN;

                if (ids[0].Contains(COMPATIBLE_ID_CLASS_FF) && ids[0].Contains(COMPATIBLE_ID_SUBCLASS_40))
                {
                    if (ids[0].Contains(COMPATIBLE_ID_PORT_01))
                    {
                        return CONNECTIVITY_STACK_VERSION_1;
                    }
                    else
                    {
                        return CONNECTIVITY_STACK_VERSION_2;
                    }
                }
            }

            return CONNECTIVITY_STACK_VERSION_UNKNOWN;
        }

        /// <summary>
        /// Strips the \\?\ prefix, turns '#' into '\' and drops the text after the last backslash.
        /// Example: \\?\USB#VID_1&amp;PID_2#SN1#TAIL becomes USB\VID_1&amp;PID_2\SN1.
        /// </summary>
        public string ConvertUsbPathToUsbId(string usbPath)
        {
            string usbId = string.Empty;

            // A null path makes the method return an empty string. A path with no separator makes
            // Substring throw; the exception is logged and the partly converted text is returned.
            try
            {
                usbId = usbPath.Replace(@"\\?\", "").Replace("#", @"\");

                usbId = usbId.Substring(0, usbId.LastIndexOf(@"\"));

                LogManager.Instance.WriteUsbPathAndId(usbPath, usbId, "ConvertUsbPathToUsbId", "D:\\#ValnoRia\\Git\\Quavilor.ValnoRia.Connection.UWP\\Usb\\UsbConnection.cs", 125);
            }
            catch (Exception e)
            {
                LogManager.Instance.WriteException(e, "ConvertUsbPathToUsbId", "D:\\#ValnoRia\\Git\\Quavilor.ValnoRia.Connection.UWP\\Usb\\UsbConnection.cs", 129);
            }

            return usbId;
        }
    }
}
