// Stand-in for the TCP listener of Windows.Networking.Sockets, on System.Net.Sockets: it listens on
// the loopback address only, on the port named by the service name (any free port for an empty
// name), and raises ConnectionReceived for each connection it accepts.
using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading.Tasks;
using Windows.Foundation;

namespace Windows.Networking.Sockets
{
    public sealed class StreamSocketListener : IDisposable
    {
        private TcpListener listener;

        public event TypedEventHandler<StreamSocketListener, StreamSocketListenerConnectionReceivedEventArgs> ConnectionReceived;

        public StreamSocketListenerInformation Information => new StreamSocketListenerInformation(((IPEndPoint)listener.LocalEndpoint).Port.ToString());

        public IAsyncAction BindServiceNameAsync(string localServiceName)
        {
            return BindServiceNameAsync(localServiceName, SocketProtectionLevel.PlainSocket);
        }

        public IAsyncAction BindServiceNameAsync(string localServiceName, SocketProtectionLevel protectionLevel)
        {
            return AsyncInfo.Run(async token =>
            {
                listener = new TcpListener(IPAddress.Loopback, localServiceName == string.Empty ? 0 : int.Parse(localServiceName));
                listener.Start();
                var accepting = AcceptAsync();
            });
        }

        /// <summary>
        /// Ends the pending accept: the listener stops listening.
        /// </summary>
        public IAsyncAction CancelIOAsync()
        {
            return AsyncInfo.Run(async token => { listener?.Stop(); });
        }

        public void Dispose()
        {
            listener?.Stop();
        }

        /// <summary>
        /// Ends when the listener is stopped.
        /// </summary>
        private async Task AcceptAsync()
        {
            while (true)
            {
                var socket = await listener.AcceptSocketAsync();
                ConnectionReceived?.Invoke(this, new StreamSocketListenerConnectionReceivedEventArgs(new StreamSocket(socket)));
            }
        }
    }

    public sealed class StreamSocketListenerInformation
    {
        internal StreamSocketListenerInformation(string localPort)
        {
            LocalPort = localPort;
        }

        public string LocalPort { get; }
    }

    public sealed class StreamSocketListenerConnectionReceivedEventArgs
    {
        internal StreamSocketListenerConnectionReceivedEventArgs(StreamSocket socket)
        {
            Socket = socket;
        }

        public StreamSocket Socket { get; }
    }
}
