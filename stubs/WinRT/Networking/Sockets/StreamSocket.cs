// Stand-in for the TCP stream socket of Windows.Networking.Sockets, on System.Net.Sockets. Every
// socket is bound to the loopback address before it connects, so it reaches this machine only. The
// socket's input and output streams are the socket itself: closing them leaves the connection to
// the socket's own Dispose.
using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Storage.Streams;

namespace Windows.Networking.Sockets
{
    public enum SocketProtectionLevel
    {
        PlainSocket,
        BluetoothEncryptionAllowNullAuthentication,
        BluetoothEncryptionWithAuthentication,
    }

    public sealed class StreamSocket : IDisposable
    {
        private readonly Socket socket;

        public StreamSocket()
            : this(new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp))
        {
        }

        internal StreamSocket(Socket socket)
        {
            this.socket = socket;
            var stream = new SocketStream(socket);
            InputStream = stream;
            OutputStream = stream;
            Information = new StreamSocketInformation(socket);
        }

        public IInputStream InputStream { get; }

        public IOutputStream OutputStream { get; }

        public StreamSocketInformation Information { get; }

        public IAsyncAction ConnectAsync(HostName remoteHostName, string remoteServiceName)
        {
            return ConnectAsync(remoteHostName, remoteServiceName, SocketProtectionLevel.PlainSocket);
        }

        /// <summary>
        /// Cancelling the action closes the socket and ends the action with OperationCanceledException.
        /// </summary>
        public IAsyncAction ConnectAsync(HostName remoteHostName, string remoteServiceName, SocketProtectionLevel protectionLevel)
        {
            // The protection level is ignored here, and the host must be an IP literal:
            // IPAddress.Parse throws FormatException on a domain name, unlike Windows, which
            // resolves it and applies the requested protection.
            return AsyncInfo.Run(async token =>
            {
                socket.Bind(new IPEndPoint(IPAddress.Loopback, 0));
                using (token.Register(socket.Dispose))
                {
                    try
                    {
                        await socket.ConnectAsync(IPAddress.Parse(remoteHostName.DisplayName), int.Parse(remoteServiceName));
                    }
                    catch (Exception) when (token.IsCancellationRequested)
                    {
                        throw new OperationCanceledException(token);
                    }
                }
            });
        }

        public void Dispose()
        {
            socket.Dispose();
        }
    }

    public sealed class StreamSocketInformation
    {
        private readonly Socket socket;

        internal StreamSocketInformation(Socket socket)
        {
            this.socket = socket;
        }

        public HostName LocalAddress => new HostName(((IPEndPoint)socket.LocalEndPoint).Address.ToString());

        public HostName RemoteHostName => new HostName(((IPEndPoint)socket.RemoteEndPoint).Address.ToString());
    }

    internal sealed class SocketStream : IInputStream, IOutputStream
    {
        private readonly Socket socket;

        internal SocketStream(Socket socket)
        {
            this.socket = socket;
        }

        public IAsyncOperation<IBuffer> ReadAsync(IBuffer buffer, uint count, InputStreamOptions options)
        {
            return AsyncInfo.Run(async token =>
            {
                // Only buffers of this stub's Buffer class work; any other IBuffer throws
                // InvalidCastException, unlike Windows, which reads into any buffer.
                var data = ((Storage.Streams.Buffer)buffer).Data;
                var read = 0;
                do
                {
                    var received = await socket.ReceiveAsync(new ArraySegment<byte>(data, read, (int)count - read), SocketFlags.None);
                    if (received == 0)
                    {
                        break;
                    }

                    read += received;
                }
                while (options == InputStreamOptions.None && read < count);

                buffer.Length = (uint)read;
                return buffer;
            });
        }

        public IAsyncOperation<uint> WriteAsync(IBuffer buffer)
        {
            return AsyncInfo.Run(async token =>
            {
                var data = buffer.ToArray();
                var sent = 0;
                while (sent < data.Length)
                {
                    sent += await socket.SendAsync(new ArraySegment<byte>(data, sent, data.Length - sent), SocketFlags.None);
                }

                return (uint)sent;
            });
        }

        public void Dispose()
        {
        }
    }
}
