/*
 * Managed mirrors of native connection records. One describes a socket connection request and the
 * other describes a USB device. The fields keep their declaration order when marshalled.
 */
using System;
using System.Runtime.InteropServices;

namespace Quavilor.ValnoRia.Connection.Usb
{
    public struct CONN_CONNECTION_PARAM
    {
        public CONN_HEADER Header;
        public CONN_TYPE Operation;
        public CONN_FAMILY IpFamily;
        public CONN_PROTO Protocol;
        public int Port;
        public bool DynamicPort;
        public int ClientPort;
    };

    public struct CONN_DEVICE_INFO
    {
        public CONN_HEADER Header;
        /// <summary>
        /// Marshalled as an inline 64-character buffer, and longer strings are truncated.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public String Suid;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public String ModelName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public String iSerialNumber;
        public ushort UsbVendorId;
        public ushort UsbProductId;
        /// <summary>
        /// Inline 256-character buffer, the largest text field here.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public String DevicePath;
        public int State;
        public int Id;
        public CONN_USB_DEVICE_SPEED UsbDeviceSpeed;
        public int UsbBulkInMaxPacketSize;
        public int UsbBulkOutMaxPacketSize;
    };
}
