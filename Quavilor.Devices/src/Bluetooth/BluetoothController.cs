using System;
using System.Runtime.InteropServices;

namespace Quavilor.Devices.Bluetooth
{
    /// <summary>
    /// Holds the sub Value
    /// </summary>
    public struct BLUETOOTH_FIND_RADIO_PARAMS
    {
        /// <summary>
        /// Contains the sub value
        /// </summary>
        public uint dwSize;
    }

    /// <summary>
    /// Holds the Bluetooth Radio Information
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct BLUETOOTH_RADIO_INFO
    {
        /// <summary>
        /// Total size of the BLUETOOTH_RADIO_INFO structure, in bytes.
        /// </summary>
        public uint dwSize;

        /// <summary>
        /// Constains the Bluetooth address.
        /// </summary>
        public UInt64 address;

        /// <summary>
        /// Contains the device name.
        /// It is recommended to call the BluetoothGetDeviceInfo function to retrieve the current name allocated to local radio.
        /// It is also recommended to call the BluetoothSetLocalService function to set the current name.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 248)]
        public string szName;

        /// <summary>
        /// Device Class of the radio, consists of three parts,Major, minor and Service Types.
        /// uClassOfDevice &amp; 0x1F00 - Major Type,    uClassOfDevice &amp; 0x00FC - Minor Type,     uClassOfDevice &amp; 0xFFE000 - Service Types
        /// </summary>
        public uint ulClassofDevice;

        /// <summary>
        /// Bluetooth manufacturer's lmp subversion
        /// </summary>
        public ushort lmpSubversion;

        /// <summary>
        ///  Bluetooth manufacturer's identifier
        /// </summary>
        public ushort manufacturer;
    }

    /// <summary>
    /// Performs Bluetooth IO operations
    /// </summary>
    public class BluetoothController
    {
        /// <summary>
        /// Closes an open object handle.
        /// </summary>
        /// <param name="hObject">A valid handle to an open object.</param>
        /// <returns></returns>
        [DllImport("kernel32.dll")]
        public static extern int CloseHandle(IntPtr hObject);

        /// <summary>
        /// Finds the first local radio installed on the system and returns a handle to access it.
        /// </summary>
        /// <param name="pbtfrp">Pointer to a BLUETOOTH_FIND_RADIO_PARAMS structure that specifies the radio query parameters.</param>
        /// <param name="phRadio">Pointer to a variable that receives a valid Bluetooth radio handle if the call is successful.</param>
        /// <returns>Returns a valid Bluetooth handle if the call is successful</returns>
        [DllImport("Bthprops.cpl")]
        public static extern IntPtr BluetoothFindFirstRadio(IntPtr pbtfrp, ref IntPtr phRadio);

        /// <summary>
        /// Determines the information about a Bluetooth radio.
        /// </summary>
        /// <param name="hRadio">Bluetooth radio handle.</param>
        /// <param name="pRadioInfo">Pointer to the buffer that receives the information that was requested.</param>
        /// <returns>Returns zero if the call is successful, or an error code otherwise.</returns>
        [DllImport("Bthprops.cpl")]
        public static extern uint BluetoothGetRadioInfo(IntPtr hRadio, IntPtr pRadioInfo);

        /// <summary>
        /// Changes the duration of the Bluetooth radio discovery period.
        /// </summary>
        /// <param name="hRadio">Bluetooth radio handle. If this parameter is NULL, then all Bluetooth radios are set to the discovery state.</param>
        /// <param name="fEnabled">Discovery request mode.</param>
        /// <returns>Returns TRUE if the call is successful, or FALSE otherwise.</returns>
        [DllImport("Bthprops.cpl")]
        public static extern bool BluetoothEnableDiscovery(IntPtr hRadio, bool fEnabled);

        /// <summary>
        /// Closes a bluetooth radio handle.
        /// </summary>
        /// <param name="hFind">Bluetooth radio handle.</param>
        /// <returns>Returns TRUE if the call is successful, or FALSE otherwise.</returns>
        [DllImport("Bthprops.cpl")]
        public static extern bool BluetoothFindRadioClose(IntPtr hFind);

        /// <summary>
        /// Gets the local Bluetooth address.
        /// </summary>
        /// <returns>Returns the Bluetooth Address</returns>
        public static UInt64 GetLocalBluetoothAddress()
        {
            UInt64 bluetoothAddress = 0;
            IntPtr hRadio = IntPtr.Zero;
            BLUETOOTH_FIND_RADIO_PARAMS fp = new BLUETOOTH_FIND_RADIO_PARAMS();
            // dwSize must hold the struct's own size, which the native call checks before using
            // the parameters.
            fp.dwSize = (uint)Marshal.SizeOf(fp);
            // The struct is copied to unmanaged memory because the import takes a raw pointer;
            // this block is freed at the end on both the found and not-found paths.
            IntPtr findParams = Marshal.AllocHGlobal(Marshal.SizeOf(fp));
            Marshal.StructureToPtr(fp, findParams, false);
            // A zero find handle means no radio was found; then hRadio is not used or closed, and
            // the result stays 0.
            IntPtr hFind = BluetoothFindFirstRadio(findParams, ref hRadio);
            if (hFind != IntPtr.Zero)
            {
                BLUETOOTH_RADIO_INFO rp = new BLUETOOTH_RADIO_INFO();
                // The native call reads dwSize to check the caller's layout matches, so it must be
                // set before the copy to the buffer.
                rp.dwSize = (uint)Marshal.SizeOf(rp);
                IntPtr buffer = Marshal.AllocHGlobal(Marshal.SizeOf(rp));
                Marshal.StructureToPtr(rp, buffer, false);

                // Gets the radio's information
                if (BluetoothGetRadioInfo(hRadio, buffer) == 0)
                {
                    // The buffer is read back only after success, since the native call fills it
                    // in place.
                    rp = (BLUETOOTH_RADIO_INFO)Marshal.PtrToStructure(buffer, typeof(BLUETOOTH_RADIO_INFO));
                    bluetoothAddress = rp.address;
                }

                if (buffer != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(buffer);
                }

                // Both the radio handle and the find handle must be closed; the radio handle with
                // CloseHandle and the find handle with BluetoothFindRadioClose.
                CloseHandle(hRadio);
                BluetoothFindRadioClose(hFind);
            }

            if (findParams != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(findParams);
            }

            return bluetoothAddress;
        }

        /// <summary>
        /// Enables or disables discovery of the first local Bluetooth radio.
        /// </summary>
        /// <returns>Returns TRUE if the call is successful, or FALSE otherwise.</returns>
        public static bool SetBTDiscovery(bool fEnabled)
        {
            // Stays false when no radio is found, so false means either no radio or a failed
            // discovery change.
            bool isEnabled = false;
            IntPtr hRadio = IntPtr.Zero;

            BLUETOOTH_FIND_RADIO_PARAMS fp = new BLUETOOTH_FIND_RADIO_PARAMS();
            fp.dwSize = (uint)Marshal.SizeOf(fp);
            IntPtr findParams = Marshal.AllocHGlobal(Marshal.SizeOf(fp));
            Marshal.StructureToPtr(fp, findParams, false);

            //Find the first bluetooth radio
            IntPtr hFind = BluetoothFindFirstRadio(findParams, ref hRadio);

            if (hFind != IntPtr.Zero)
            {
                // Only the first radio found is changed, not every radio on the system.
                isEnabled = BluetoothEnableDiscovery(hRadio, fEnabled);
                // Handles are released whether or not the discovery change succeeded.
                CloseHandle(hRadio);
                BluetoothFindRadioClose(hFind);
            }

            if (findParams != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(findParams);
            }

            return isEnabled;
        }
    }
}
