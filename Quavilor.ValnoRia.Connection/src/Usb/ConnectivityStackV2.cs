/*
 * Provides the second version of the native connection binding, loading ss_conn_lib2.dll and
 * passing version 2 to ConnectivityStackBase. Each protected override forwards its arguments to
 * the same-named entry point in that library and returns the native CONN_ERROR without checking
 * it. The handle flow matches V1. The stack handle from ConnStackOpen opens devices and registers
 * notifications, a device handle opens connections, and a connection handle is queried for its
 * address and port before being closed. Because only the library name differs from V1, the two
 * bindings can sit side by side and each resolves its own DLL on first use.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;

namespace Quavilor.ValnoRia.Connection.Usb
{
    /// <summary>
    /// Represents the ConnectivityStackV2 class.
    /// </summary>
    [SuppressMessage("Microsoft.Interoperability", "CA1401:PInvokesShouldNotBeVisible")]
    public sealed class ConnectivityStackV2 : ConnectivityStackBase
    {
        /// <summary>
        /// Passed to the base constructor to identify this binding as version 2.
        /// </summary>
        private const int ConnectivityStackV2Version = 2;
        /// <summary>
        /// Loaded lazily by the runtime on the first native call, so a missing file fails that call
        /// rather than the constructor.
        /// </summary>
        private const string ConnectivityStackV2LibraryDll = "ss_conn_lib2.dll";

        [DllImport(ConnectivityStackV2LibraryDll, EntryPoint = "ConnlibStartup", CharSet = CharSet.Ansi)]
        private static extern CONN_ERROR ConnlibStartupV2();

        [DllImport(ConnectivityStackV2LibraryDll, EntryPoint = "ConnlibCleanup", CharSet = CharSet.Ansi)]
        private static extern CONN_ERROR ConnlibCleanupV2();

        /// <summary>
        /// The device list block is owned by the native side and is released only through
        /// ConnlibGetDeviceListFree with the same pointer.
        /// </summary>
        [DllImport(ConnectivityStackV2LibraryDll, EntryPoint = "ConnlibGetDeviceList", CharSet = CharSet.Ansi)]
        private static extern CONN_ERROR ConnlibGetDeviceListV2(out IntPtr DeviceInfo, out int Count);

        [DllImport(ConnectivityStackV2LibraryDll, EntryPoint = "ConnlibGetDeviceListFree", CharSet = CharSet.Ansi)]
        private static extern CONN_ERROR ConnlibGetDeviceListFreeV2(IntPtr DeviceInfo);

        [DllImport(ConnectivityStackV2LibraryDll, EntryPoint = "ConnlibStackOpen", CharSet = CharSet.Ansi)]
        private static extern CONN_ERROR ConnlibStackOpenV2(out IntPtr hStack);

        [DllImport(ConnectivityStackV2LibraryDll, EntryPoint = "ConnlibStackClose", CharSet = CharSet.Ansi)]
        private static extern CONN_ERROR ConnlibStackCloseV2(IntPtr hStack);

        /// <summary>
        /// The ref structure lets the native code read the caller's settings and write updates back
        /// into the same copy.
        /// </summary>
        [DllImport(ConnectivityStackV2LibraryDll, EntryPoint = "ConnlibStackRegisterNotification", CharSet = CharSet.Ansi)]
        private static extern CONN_ERROR ConnlibStackRegisterNotificationV2(IntPtr hStack, ref CONN_NOTIFICATION_PARAM Param);

        /// <summary>
        /// Suid is marshalled as an ANSI null-terminated string because of CharSet.Ansi.
        /// </summary>
        [DllImport(ConnectivityStackV2LibraryDll, EntryPoint = "ConnlibDeviceOpen", CharSet = CharSet.Ansi)]
        private static extern CONN_ERROR ConnlibDeviceOpenV2(IntPtr hStack, string Suid, out IntPtr hDevice);

        [DllImport(ConnectivityStackV2LibraryDll, EntryPoint = "ConnlibDeviceClose", CharSet = CharSet.Ansi)]
        private static extern CONN_ERROR ConnlibDeviceCloseV2(IntPtr hDevice);

        /// <summary>
        /// The connection parameters travel by reference; the handle written to hConnection is what
        /// the close and query imports take.
        /// </summary>
        [DllImport(ConnectivityStackV2LibraryDll, EntryPoint = "ConnlibConnectionOpen", CharSet = CharSet.Ansi)]
        private static extern CONN_ERROR ConnlibConnectionOpenV2(IntPtr hDevice, ref CONN_CONNECTION_PARAM Param, out IntPtr hConnection);

        [DllImport(ConnectivityStackV2LibraryDll, EntryPoint = "ConnlibConnectionClose", CharSet = CharSet.Ansi)]
        private static extern CONN_ERROR ConnlibConnectionCloseV2(IntPtr hConnection);

        /// <summary>
        /// The native side fills memory the caller points to; nothing here allocates or frees it.
        /// </summary>
        [DllImport(ConnectivityStackV2LibraryDll, EntryPoint = "ConnlibConnectionGetIpAddr", CharSet = CharSet.Ansi)]
        private static extern CONN_ERROR ConnlibConnectionGetIpAddrV2(IntPtr hConnection, IntPtr IpAddr);

        [DllImport(ConnectivityStackV2LibraryDll, EntryPoint = "ConnlibConnectionGetPort", CharSet = CharSet.Ansi)]
        private static extern CONN_ERROR ConnlibConnectionGetPortV2(IntPtr hConnection, out int Port);

        /// <summary>
        /// Only sets the version through the base constructor; no native call happens until a hook
        /// runs.
        /// </summary>
        public ConnectivityStackV2() : base(ConnectivityStackV2Version)
        {
        }

        #region private methods

        protected override CONN_ERROR ConnStartup()
        {
            return ConnlibStartupV2();
        }

        protected override CONN_ERROR ConnCleanup()
        {
            return ConnlibCleanupV2();
        }

        protected override CONN_ERROR ConnGetDeviceList(out IntPtr deviceInfo, out int count)
        {
            // Count and pointer are meaningful only when the returned status reports success; they
            // are forwarded as written.
            return ConnlibGetDeviceListV2(out deviceInfo, out count);
        }

        protected override CONN_ERROR ConnGetDeviceListFree(IntPtr deviceInfo)
        {
            return ConnlibGetDeviceListFreeV2(deviceInfo);
        }

        protected override CONN_ERROR ConnStackOpen(out IntPtr stack)
        {
            return ConnlibStackOpenV2(out stack);
        }

        /// <summary>
        /// Passing a handle that did not come from ConnStackOpen is not guarded against here.
        /// </summary>
        protected override CONN_ERROR ConnStackClose(IntPtr stack)
        {
            return ConnlibStackCloseV2(stack);
        }

        protected override CONN_ERROR ConnStackRegisterNotification(IntPtr stack, ref CONN_NOTIFICATION_PARAM param)
        {
            return ConnlibStackRegisterNotificationV2(stack, ref param);
        }

        /// <summary>
        /// A null suid is passed on as a null pointer, with no managed check.
        /// </summary>
        protected override CONN_ERROR ConnDeviceOpen(IntPtr stack, string suid, out IntPtr device)
        {
            return ConnlibDeviceOpenV2(stack, suid, out device);
        }

        protected override CONN_ERROR ConnDeviceClose(IntPtr device)
        {
            return ConnlibDeviceCloseV2(device);
        }

        /// <summary>
        /// Changes the native side makes to param reach the caller because the ref is forwarded
        /// straight through.
        /// </summary>
        protected override CONN_ERROR ConnConnectionOpen(IntPtr device, ref CONN_CONNECTION_PARAM param, out IntPtr connection)
        {
            return ConnlibConnectionOpenV2(device, ref param, out connection);
        }

        protected override CONN_ERROR ConnConnectionClose(IntPtr connection)
        {
            return ConnlibConnectionCloseV2(connection);
        }

        /// <summary>
        /// The ipAddress pointer must stay valid for the whole call, since the native side writes
        /// through it.
        /// </summary>
        protected override CONN_ERROR ConnConnectionGetIpAddress(IntPtr connection, IntPtr ipAddress)
        {
            return ConnlibConnectionGetIpAddrV2(connection, ipAddress);
        }

        /// <summary>
        /// The port value and status are both returned exactly as the native call produces them.
        /// </summary>
        protected override CONN_ERROR ConnConnectionGetPort(IntPtr connection, out int port)
        {
            return ConnlibConnectionGetPortV2(connection, out port);
        }

        #endregion
    }
}
