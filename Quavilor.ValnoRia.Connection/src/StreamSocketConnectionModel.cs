/*
 * Holds the target of a StreamSocket connection: host, service name and protection level. It
 * connects a socket that the caller supplies. Instances come only from the three Create factories,
 * but the properties remain settable afterwards. ConnectAsync awaits the connect.
 * GetConnectAsyncAction returns the pending platform operation, so the caller can cancel it or
 * attach its own completion.
 */
using System;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Networking;
using Windows.Networking.Sockets;

namespace Quavilor.ValnoRia.Connection
{
    public class StreamSocketConnectionModel
    {
        public HostName RemoteHostName { get; set; }
        /// <summary>
        /// Starts as an empty string, so a model from the parameterless Create holds an empty
        /// string and not null.
        /// </summary>
        public string RemoteServiceName { get; set; } = string.Empty;
        public SocketProtectionLevel ProtectionLevel { get; set; }

        public static StreamSocketConnectionModel Create()
        {
            return new StreamSocketConnectionModel();
        }

        private StreamSocketConnectionModel()
        {
        }

        /// <summary>
        /// ProtectionLevel keeps its default, PlainSocket, so connects use the overload without a
        /// protection level.
        /// </summary>
        public static StreamSocketConnectionModel Create(HostName remoteHostName, string remoteServiceName)
        {
            return new StreamSocketConnectionModel(remoteHostName, remoteServiceName);
        }

        private StreamSocketConnectionModel(HostName remoteHostName, string remoteServiceName)
        {
            RemoteHostName = remoteHostName;
            RemoteServiceName = remoteServiceName;
        }

        public static StreamSocketConnectionModel Create(HostName remoteHostName, string remoteServiceName, SocketProtectionLevel protectionLevel)
        {
            return new StreamSocketConnectionModel(remoteHostName, remoteServiceName, protectionLevel);
        }

        private StreamSocketConnectionModel(HostName remoteHostName, string remoteServiceName, SocketProtectionLevel protectionLevel)
        {
            RemoteHostName = remoteHostName;
            RemoteServiceName = remoteServiceName;
            ProtectionLevel = protectionLevel;
        }

        /// <summary>
        /// True when either part of the endpoint is missing. A model from the parameterless Create
        /// stays empty until both properties are set.
        /// </summary>
        public bool IsEmpty()
        {
            return (RemoteHostName == null || string.IsNullOrEmpty(RemoteServiceName));
        }

        public async Task ConnectAsync(StreamSocket socket)
        {
            // PlainSocket uses the two-argument overload; any other level, such as Tls12, goes to
            // the overload that negotiates that protection.
            if (ProtectionLevel != SocketProtectionLevel.PlainSocket)
            {
                await socket.ConnectAsync(this.RemoteHostName, this.RemoteServiceName, this.ProtectionLevel);
            }
            else
            {
                await socket.ConnectAsync(this.RemoteHostName, this.RemoteServiceName);
            }
        }

        public IAsyncAction GetConnectAsyncAction(StreamSocket socket)
        {
            if (ProtectionLevel != SocketProtectionLevel.PlainSocket)
            {
                return socket.ConnectAsync(this.RemoteHostName, this.RemoteServiceName, this.ProtectionLevel);
            }
            else
            {
                return socket.ConnectAsync(this.RemoteHostName, this.RemoteServiceName);
            }
        }
    }
}
