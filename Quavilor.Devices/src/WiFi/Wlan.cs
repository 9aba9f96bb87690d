/*
 * Declares the wlanapi.dll entry points and the enum values and structures passed to them. Each
 * function's result is an error code that callers hand to ThrowIfError. Buffers the API hands back
 * must be released through WlanFreeMemory. The enums list only the values this code uses.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace Quavilor.Devices.WiFi
{
    /// <summary>
    /// The Native Wifi API (wlanapi.dll): the functions, values and structures WlanClient uses.
    /// </summary>
    public static class Wlan
    {
        /// <summary>
        /// The API version requested from WlanOpenHandle; the negotiated version comes back
        /// separately.
        /// </summary>
        internal const uint ClientVersion = 2;

        /// <summary>
        /// States not listed here still arrive from the API as plain numbers when cast to this
        /// enum.
        /// </summary>
        public enum WlanInterfaceState
        {
            NotReady = 0,
            Connected = 1,
            Disconnected = 4,
        }

        public enum WlanProfileFlags
        {
            AllUser = 0,
        }

        public enum WlanConnectionMode
        {
            Profile = 0,
        }

        public enum Dot11BssType
        {
            Any = 3,
        }

        public enum WlanReasonCode
        {
            Success = 0,
        }

        internal enum WlanIntfOpcode
        {
            RadioState = 4,
            InterfaceState = 6,
            CurrentConnection = 7,
        }

        /// <summary>
        /// Numbered implicitly from 0, so the order of the members fixes the values sent to and
        /// read from the API.
        /// </summary>
        internal enum Dot11RadioState
        {
            Unknown,
            On,
            Off,
        }

        /// <summary>
        /// State and profile of an interface's current connection (the leading members of
        /// WLAN_CONNECTION_ATTRIBUTES).
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct WlanConnectionAttributes
        {
            public WlanInterfaceState isState;
            public WlanConnectionMode wlanConnectionMode;
            /// <summary>
            /// ByValTStr with SizeConst 256 and the Unicode charset gives an inline buffer of 256
            /// UTF-16 characters, 512 bytes.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string profileName;
        }

        /// <summary>
        /// The marshalled size of this struct is the stride WlanClient steps by when reading the
        /// interface list.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        internal struct WlanInterfaceInfo
        {
            /// <summary>
            /// The GUID identifies the interface in every later per-interface call.
            /// </summary>
            public Guid interfaceGuid;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string interfaceDescription;
            public WlanInterfaceState isState;
        }

        [StructLayout(LayoutKind.Sequential)]
        internal struct WlanPhyRadioState
        {
            /// <summary>
            /// Each member is 4 bytes, so the structure is 12 bytes, the size WlanClient passes to
            /// WlanSetInterface.
            /// </summary>
            public uint dwPhyIndex;
            public Dot11RadioState dot11SoftwareRadioState;
            public Dot11RadioState dot11HardwareRadioState;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        internal struct WlanConnectionParameters
        {
            public WlanConnectionMode wlanConnectionMode;
            /// <summary>
            /// With the Unicode charset the profile name is marshalled as a pointer to a UTF-16
            /// string.
            /// </summary>
            public string profile;
            /// <summary>
            /// ConnectSynchronously leaves both pointers zero, and flags too.
            /// </summary>
            public IntPtr dot11SsidPtr;
            public IntPtr desiredBssidListPtr;
            public Dot11BssType dot11BssType;
            public uint flags;
        }

        /// <summary>
        /// Results are error codes meant for ThrowIfError.
        /// </summary>
        [DllImport("wlanapi.dll")]
        internal static extern int WlanOpenHandle(uint clientVersion, IntPtr reserved, out uint negotiatedVersion, out IntPtr clientHandle);

        [DllImport("wlanapi.dll")]
        internal static extern int WlanCloseHandle(IntPtr clientHandle, IntPtr reserved);

        [DllImport("wlanapi.dll")]
        internal static extern int WlanEnumInterfaces(IntPtr clientHandle, IntPtr reserved, out IntPtr interfaceList);

        [DllImport("wlanapi.dll")]
        internal static extern int WlanQueryInterface(IntPtr clientHandle, [In] ref Guid interfaceGuid, WlanIntfOpcode opCode, IntPtr reserved, out int dataSize, out IntPtr data, IntPtr opcodeValueType);

        [DllImport("wlanapi.dll")]
        internal static extern int WlanSetInterface(IntPtr clientHandle, [In] ref Guid interfaceGuid, WlanIntfOpcode opCode, int dataSize, [In] ref WlanPhyRadioState data, IntPtr reserved);

        [DllImport("wlanapi.dll", CharSet = CharSet.Unicode)]
        internal static extern int WlanSetProfile(IntPtr clientHandle, [In] ref Guid interfaceGuid, WlanProfileFlags flags, string profileXml, string allUserProfileSecurity, bool overwrite, IntPtr reserved, out WlanReasonCode reasonCode);

        [DllImport("wlanapi.dll")]
        internal static extern int WlanConnect(IntPtr clientHandle, [In] ref Guid interfaceGuid, [In] ref WlanConnectionParameters connectionParameters, IntPtr reserved);

        [DllImport("wlanapi.dll", CharSet = CharSet.Unicode)]
        internal static extern int WlanDeleteProfile(IntPtr clientHandle, [In] ref Guid interfaceGuid, string profileName, IntPtr reserved);

        /// <summary>
        /// Releases the buffers that WlanEnumInterfaces and WlanQueryInterface hand back.
        /// </summary>
        [DllImport("wlanapi.dll")]
        internal static extern void WlanFreeMemory(IntPtr memory);

        /// <summary>
        /// An error code of the API becomes a Win32Exception.
        /// </summary>
        internal static void ThrowIfError(int result)
        {
            // A non-zero code, for example from WlanOpenHandle in the WlanClient constructor,
            // becomes a Win32Exception whose message is the system text for that code.
            if (result != 0)
            {
                throw new Win32Exception(result);
            }
        }
    }
}
