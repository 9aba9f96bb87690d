/*
 * Declares a USB connectivity stack in which every call returns a CONN_ERROR and passes native
 * handles as IntPtr. Handles chain from one call to the next: StackOpen yields the stack that
 * DeviceOpen takes, and DeviceOpen yields the device that ConnectionOpen takes.
 */
using System;

namespace Quavilor.ValnoRia.Connection.Usb
{
    public interface IConnectivityStack
    {
        int Version { get; set; }
        IntPtr DeviceHandle { get; set; }
        IntPtr StackHandle { get; set; }
        CONN_ERROR Startup();
        CONN_ERROR Cleanup();
        CONN_ERROR GetDeviceList(out IntPtr deviceInfo, out int count);
        CONN_ERROR GetDeviceListFree(IntPtr deviceInfo);
        CONN_ERROR StackOpen(out IntPtr stack);
        CONN_ERROR StackClose(IntPtr stack);
        CONN_ERROR StackRegisterNotification(IntPtr stack, ref CONN_NOTIFICATION_PARAM param);
        CONN_ERROR DeviceOpen(IntPtr stack, string suid, out IntPtr device);
        CONN_ERROR DeviceClose(IntPtr device);
        CONN_ERROR ConnectionOpen(IntPtr device, ref CONN_CONNECTION_PARAM param, out IntPtr connection);
        CONN_ERROR ConnectionClose(IntPtr connection);
        /// <summary>
        /// Unlike the port, the address comes back through a pointer the caller supplies rather
        /// than an out value.
        /// </summary>
        CONN_ERROR ConnectionGetIpAddress(IntPtr connection, IntPtr ipAddress);
        CONN_ERROR ConnectionGetPort(IntPtr connection, out int port);
    }
}
