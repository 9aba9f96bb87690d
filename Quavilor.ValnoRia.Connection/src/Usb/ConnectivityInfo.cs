/*
 * Builds the connection parameter block for opening a native connection. The header gets type 1,
 * revision 1 and the marshalled size of the struct. The caller's operation, protocol and port
 * follow, with IPv4, dynamic port off and client port 0. Version and Handle are left unset.
 */
using System;
using System.Runtime.InteropServices;

namespace Quavilor.ValnoRia.Connection.Usb
{
    public class ConnectivityInfo
    {
        public int Version { get; set; }
        public IntPtr Handle { get; set; }
        public CONN_CONNECTION_PARAM Param;

        public ConnectivityInfo(CONN_TYPE connectionType, CONN_PROTO protocol, int requestPort)
        {
            Param.Header.Type = 1;
            Param.Header.Revision = 1;
            Param.Header.Size = (UInt16)Marshal.SizeOf<CONN_CONNECTION_PARAM>();
            Param.Operation = connectionType;
            
            Param.IpFamily = CONN_FAMILY.CONN_FAMILY_IPv4;
            Param.Protocol = protocol;
            Param.Port = requestPort;
            Param.DynamicPort = false;
            Param.ClientPort = 0;
        }
    };
}
