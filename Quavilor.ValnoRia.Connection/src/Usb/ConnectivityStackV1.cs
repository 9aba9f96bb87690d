/*
 * Binds the native connection library in ss_conn_lib.dll through P/Invoke and implements each
 * ConnectivityStackBase hook by forwarding its arguments to the matching native entry point and
 * returning that entry point's CONN_ERROR unchanged. Handles chain through the calls.
 * ConnStackOpen yields a stack handle, which ConnDeviceOpen and ConnStackRegisterNotification
 * take. ConnDeviceOpen yields a device handle for ConnConnectionOpen, and the resulting connection
 * handle feeds the IP address and port queries. No status is checked or translated here, and the
 * class also holds one static NotificationParam value that every instance shares.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;

namespace Quavilor.ValnoRia.Connection.Usb
{
    /// <summary>
    /// Represents the ConnectivityStackV1 class.
    /// </summary>
    [SuppressMessage("Microsoft.Interoperability", "CA1401:PInvokesShouldNotBeVisible")]
    public sealed class ConnectivityStackV1 : ConnectivityStackBase
    {
        /// <summary>
        /// Version number handed to the base constructor; ConnectivityStackV2 passes 2.
        /// </summary>
        private const int ConnectivityStackV1Version = 1;
        /// <summary>
        /// Resolved by the runtime on the first call to any import below, so a missing library
        /// shows up as a DllNotFoundException at that call, not at construction.
        /// </summary>
        private const string ConnectivityStackV1LibraryDll = "ss_conn_lib.dll";

        /// <summary>
        /// CharSet.Ansi only matters for the string argument of ConnlibDeviceOpen, which is
        /// marshalled as a null-terminated single-byte string.
        /// </summary>
        [DllImport(ConnectivityStackV1LibraryDll, EntryPoint = "ConnlibStartup", CharSet = CharSet.Ansi)]
        private static extern CONN_ERROR ConnlibStartupV1();

        [DllImport(ConnectivityStackV1LibraryDll, EntryPoint = "ConnlibCleanup", CharSet = CharSet.Ansi)]
        private static extern CONN_ERROR ConnlibCleanupV1();

        /// <summary>
        /// Returns a natively allocated block and an item count; the pointer must be given back to
        /// ConnlibGetDeviceListFree, not freed by managed code.
        /// </summary>
        [DllImport(ConnectivityStackV1LibraryDll, EntryPoint = "ConnlibGetDeviceList", CharSet = CharSet.Ansi)]
        private static extern CONN_ERROR ConnlibGetDeviceListV1(out IntPtr DeviceInfo, out int Count);

        [DllImport(ConnectivityStackV1LibraryDll, EntryPoint = "ConnlibGetDeviceListFree", CharSet = CharSet.Ansi)]
        private static extern CONN_ERROR ConnlibGetDeviceListFreeV1(IntPtr DeviceInfo);

        /// <summary>
        /// The stack handle written here is the input that the register, device-open and
        /// stack-close calls expect.
        /// </summary>
        [DllImport(ConnectivityStackV1LibraryDll, EntryPoint = "ConnlibStackOpen", CharSet = CharSet.Ansi)]
        private static extern CONN_ERROR ConnlibStackOpenV1(out IntPtr hStack);

        [DllImport(ConnectivityStackV1LibraryDll, EntryPoint = "ConnlibStackClose", CharSet = CharSet.Ansi)]
        private static extern CONN_ERROR ConnlibStackCloseV1(IntPtr hStack);

        /// <summary>
        /// The structure is passed by reference, so the native side sees a pointer to the caller's
        /// copy and any changes it makes flow back.
        /// </summary>
        [DllImport(ConnectivityStackV1LibraryDll, EntryPoint = "ConnlibStackRegisterNotification", CharSet = CharSet.Ansi)]
        private static extern CONN_ERROR ConnlibStackRegisterNotificationV1(IntPtr hStack, ref CONN_NOTIFICATION_PARAM Param);

        /// <summary>
        /// The Suid string is converted to ANSI, so characters outside the system code page can
        /// reach the native side altered.
        /// </summary>
        [DllImport(ConnectivityStackV1LibraryDll, EntryPoint = "ConnlibDeviceOpen", CharSet = CharSet.Ansi)]
        private static extern CONN_ERROR ConnlibDeviceOpenV1(IntPtr hStack, string Suid, out IntPtr hDevice);

        [DllImport(ConnectivityStackV1LibraryDll, EntryPoint = "ConnlibDeviceClose", CharSet = CharSet.Ansi)]
        private static extern CONN_ERROR ConnlibDeviceCloseV1(IntPtr hDevice);

        /// <summary>
        /// Takes a device handle from ConnlibDeviceOpen and writes a connection handle for the
        /// close, address and port calls.
        /// </summary>
        [DllImport(ConnectivityStackV1LibraryDll, EntryPoint = "ConnlibConnectionOpen", CharSet = CharSet.Ansi)]
        private static extern CONN_ERROR ConnlibConnectionOpenV1(IntPtr hDevice, ref CONN_CONNECTION_PARAM Param, out IntPtr hConnection);

        [DllImport(ConnectivityStackV1LibraryDll, EntryPoint = "ConnlibConnectionClose", CharSet = CharSet.Ansi)]
        private static extern CONN_ERROR ConnlibConnectionCloseV1(IntPtr hConnection);

        /// <summary>
        /// IpAddr is passed by value as a raw pointer, so the caller owns the buffer the native
        /// side writes into and must size it.
        /// </summary>
        [DllImport(ConnectivityStackV1LibraryDll, EntryPoint = "ConnlibConnectionGetIpAddr", CharSet = CharSet.Ansi)]
        private static extern CONN_ERROR ConnlibConnectionGetIpAddrV1(IntPtr hConnection, IntPtr IpAddr);

        [DllImport(ConnectivityStackV1LibraryDll, EntryPoint = "ConnlibConnectionGetPort", CharSet = CharSet.Ansi)]
        private static extern CONN_ERROR ConnlibConnectionGetPortV1(IntPtr hConnection, out int Port);

        /// <summary>
        /// Static, so one value is shared by all instances of this class; V2 has no counterpart.
        /// </summary>
        public static CONN_NOTIFICATION_PARAM NotificationParam { get; set; }

        /// <summary>
        /// The base constructor receives the constant version 1.
        /// </summary>
        public ConnectivityStackV1() : base(ConnectivityStackV1Version)
        {
        }

        #region private methods

        protected override CONN_ERROR ConnStartup()
        {
            return ConnlibStartupV1();
        }

        protected override CONN_ERROR ConnCleanup()
        {
            return ConnlibCleanupV1();
        }

        protected override CONN_ERROR ConnGetDeviceList(out IntPtr deviceInfo, out int count)
        {
            // Both out values come straight from the native call; with a failing status their
            // contents are whatever the native side left.
            return ConnlibGetDeviceListV1(out deviceInfo, out count);
        }

        protected override CONN_ERROR ConnGetDeviceListFree(IntPtr deviceInfo)
        {
            return ConnlibGetDeviceListFreeV1(deviceInfo);
        }

        protected override CONN_ERROR ConnStackOpen(out IntPtr stack)
        {
            return ConnlibStackOpenV1(out stack);
        }

        protected override CONN_ERROR ConnStackClose(IntPtr stack)
        {
            return ConnlibStackCloseV1(stack);
        }

        protected override CONN_ERROR ConnStackRegisterNotification(IntPtr stack, ref CONN_NOTIFICATION_PARAM param)
        {
            return ConnlibStackRegisterNotificationV1(stack, ref param);
        }

        /// <summary>
        /// Forwards the caller's string without checks, so a null suid is marshalled as a null
        /// pointer.
        /// </summary>
        protected override CONN_ERROR ConnDeviceOpen(IntPtr stack, string suid, out IntPtr device)
        {
            return ConnlibDeviceOpenV1(stack, suid, out device);
        }

        protected override CONN_ERROR ConnDeviceClose(IntPtr device)
        {
            return ConnlibDeviceCloseV1(device);
        }

        protected override CONN_ERROR ConnConnectionOpen(IntPtr device, ref CONN_CONNECTION_PARAM param, out IntPtr connection)
        {
            return ConnlibConnectionOpenV1(device, ref param, out connection);
        }

        protected override CONN_ERROR ConnConnectionClose(IntPtr connection)
        {
            return ConnlibConnectionCloseV1(connection);
        }

        /// <summary>
        /// The pointer is forwarded untouched, so buffer lifetime and size stay with the caller.
        /// </summary>
        protected override CONN_ERROR ConnConnectionGetIpAddress(IntPtr connection, IntPtr ipAddress)
        {
            return ConnlibConnectionGetIpAddrV1(connection, ipAddress);
        }

        /// <summary>
        /// The port is returned through an int out parameter without range checks.
        /// </summary>
        protected override CONN_ERROR ConnConnectionGetPort(IntPtr connection, out int port)
        {
            return ConnlibConnectionGetPortV1(connection, out port);
        }

        #endregion
    }
}
