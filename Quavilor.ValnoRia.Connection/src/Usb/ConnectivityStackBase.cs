/*
 * Declares the operations of a native connectivity library as abstract methods. Each has a public
 * wrapper that logs entry and returns the subclass's CONN_ERROR unchanged. Handles pass from call
 * to call: StackOpen yields a stack handle for StackRegisterNotification and DeviceOpen, and
 * DeviceOpen yields a device handle for ConnectionOpen. ConnectionOpen then yields a connection
 * handle for the address, port and close calls. The entry-point constants give subclasses the
 * export names to bind to, and no method here checks the returned codes, so callers must.
 */
using Quavilor.Foundation.Diagnostics;
using System;

namespace Quavilor.ValnoRia.Connection.Usb
{
    public abstract class ConnectivityStackBase : IConnectivityStack
    {
        /// <summary>
        /// These are the native export names, one for each abstract method; the export for the IP
        /// address call is spelled with IpAddr.
        /// </summary>
        protected const string ConnlibStartup_EntryPoint = "ConnlibStartup";
        protected const string ConnlibCleanup_EntryPoint = "ConnlibCleanup";
        protected const string ConnlibGetDeviceList_EntryPoint = "ConnlibGetDeviceList";
        protected const string ConnlibGetDeviceListFree_EntryPoint = "ConnlibGetDeviceListFree";
        protected const string ConnlibStackOpen_EntryPoint = "ConnlibStackOpen";
        protected const string ConnlibStackClose_EntryPoint = "ConnlibStackClose";
        protected const string ConnlibStackRegisterNotification_EntryPoint = "ConnlibStackRegisterNotification";
        protected const string ConnlibDeviceOpen_EntryPoint = "ConnlibDeviceOpen";
        protected const string ConnlibDeviceClose_EntryPoint = "ConnlibDeviceClose";
        protected const string ConnlibConnectionOpen_EntryPoint = "ConnlibConnectionOpen";
        protected const string ConnlibConnectionClose_EntryPoint = "ConnlibConnectionClose";
        protected const string ConnlibConnectionGetIpAddr_EntryPoint = "ConnlibConnectionGetIpAddr";
        protected const string ConnlibConnectionGetPort_EntryPoint = "ConnlibConnectionGetPort";

        /// <summary>
        /// Implementations return the native status code, and the public wrappers neither translate
        /// it nor throw on it.
        /// </summary>
        protected abstract CONN_ERROR ConnStartup();
        protected abstract CONN_ERROR ConnCleanup();
        /// <summary>
        /// Yields a pointer to native memory plus an element count. GetDeviceListFree accepts a
        /// pointer of the same kind to hand back to the native side.
        /// </summary>
        protected abstract CONN_ERROR ConnGetDeviceList(out IntPtr deviceInfo, out int count);
        protected abstract CONN_ERROR ConnGetDeviceListFree(IntPtr deviceInfo);
        protected abstract CONN_ERROR ConnStackOpen(out IntPtr stack);
        protected abstract CONN_ERROR ConnStackClose(IntPtr stack);
        protected abstract CONN_ERROR ConnStackRegisterNotification(IntPtr stack, ref CONN_NOTIFICATION_PARAM param);
        protected abstract CONN_ERROR ConnDeviceOpen(IntPtr stack, string suid, out IntPtr device);
        protected abstract CONN_ERROR ConnDeviceClose(IntPtr device);
        protected abstract CONN_ERROR ConnConnectionOpen(IntPtr device, ref CONN_CONNECTION_PARAM param, out IntPtr connection);
        protected abstract CONN_ERROR ConnConnectionClose(IntPtr connection);
        /// <summary>
        /// The address is written into a buffer the caller supplies, not returned; the caller owns
        /// and sizes that memory.
        /// </summary>
        protected abstract CONN_ERROR ConnConnectionGetIpAddress(IntPtr connection, IntPtr ipAddress);
        protected abstract CONN_ERROR ConnConnectionGetPort(IntPtr connection, out int port);

        /// <summary>
        /// Version is stored and logged, and nothing in this class reads it again.
        /// </summary>
        public ConnectivityStackBase(int version)
        {
            Version = version;
            LogManager.Instance.Write($"Version {Version}");
        }

        public int Version { get; set; }

        /// <summary>
        /// Not assigned by this class. StackOpen and DeviceOpen return handles only through out
        /// parameters, so callers must store them here if they need them later.
        /// </summary>
        public IntPtr DeviceHandle { get; set; }
        public IntPtr StackHandle { get; set; }

        /// <summary>
        /// Every public wrapper has this shape: log "(+)", then delegate. The log line therefore
        /// appears even when the native call then fails.
        /// </summary>
        public CONN_ERROR Startup()
        {
            LogManager.Instance.Write("(+)");
            return ConnStartup();
        }

        public CONN_ERROR Cleanup()
        {
            LogManager.Instance.Write("(+)");
            return ConnCleanup();
        }

        public CONN_ERROR GetDeviceList(out IntPtr deviceInfo, out int count)
        {
            LogManager.Instance.Write("(+)");

            return ConnGetDeviceList(out deviceInfo, out count);
        }

        public CONN_ERROR GetDeviceListFree(IntPtr deviceInfo)
        {
            LogManager.Instance.Write("(+)");

            return ConnGetDeviceListFree(deviceInfo);
        }

        public CONN_ERROR StackOpen(out IntPtr stack)
        {
            LogManager.Instance.Write("(+)");

            return ConnStackOpen(out stack);
        }

        public CONN_ERROR StackClose(IntPtr stack)
        {
            LogManager.Instance.Write("(+)");

            return ConnStackClose(stack);
        }

        /// <summary>
        /// Passed by reference, so any change the implementation makes to the struct is visible to
        /// the caller afterwards.
        /// </summary>
        public CONN_ERROR StackRegisterNotification(IntPtr stack, ref CONN_NOTIFICATION_PARAM param)
        {
            LogManager.Instance.Write("(+)");

            return ConnStackRegisterNotification(stack, ref param);
        }

        public CONN_ERROR DeviceOpen(IntPtr stack, string suid, out IntPtr device)
        {
            LogManager.Instance.Write("(+)");

            return ConnDeviceOpen(stack, suid, out device);
        }

        public CONN_ERROR DeviceClose(IntPtr device)
        {
            LogManager.Instance.Write("(+)");

            return ConnDeviceClose(device);
        }

        /// <summary>
        /// Takes a CONN_CONNECTION_PARAM by reference, such as the Param field of ConnectivityInfo;
        /// the connection handle comes back through the out parameter.
        /// </summary>
        public CONN_ERROR ConnectionOpen(IntPtr device, ref CONN_CONNECTION_PARAM param, out IntPtr connection)
        {
            LogManager.Instance.Write("(+)");

            return ConnConnectionOpen(device, ref param, out connection);
        }
        
        public CONN_ERROR ConnectionClose(IntPtr connection)
        {
            LogManager.Instance.Write("(+)");

            return ConnConnectionClose(connection);
        }

        public CONN_ERROR ConnectionGetIpAddress(IntPtr connection, IntPtr ipAddress)
        {
            LogManager.Instance.Write("(+)");

            return ConnConnectionGetIpAddress(connection, ipAddress);
        }

        public CONN_ERROR ConnectionGetPort(IntPtr connection, out int port)
        {
            LogManager.Instance.Write("(+)");

            return ConnConnectionGetPort(connection, out port);
        }
    }
}
