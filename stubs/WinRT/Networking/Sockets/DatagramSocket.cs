// Stand-in for the UDP socket of Windows.Networking.Sockets, on System.Net.Sockets. The socket is
// bound to the loopback address only (on the port named by BindServiceNameAsync, or on any free
// port when it first connects or sends), so it sends from and receives on this machine only.
// Every datagram received raises MessageReceived.
using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Storage.Streams;

namespace Windows.Networking.Sockets
{
    public sealed class DatagramSocket : IDisposable
    {
        private UdpClient client;

        public event TypedEventHandler<DatagramSocket, DatagramSocketMessageReceivedEventArgs> MessageReceived;

        public IAsyncAction BindServiceNameAsync(string localServiceName)
        {
            return AsyncInfo.Run(async token => { Bind(int.Parse(localServiceName)); });
        }

        public IAsyncAction ConnectAsync(HostName remoteHostName, string remoteServiceName)
        {
            return AsyncInfo.Run(async token => Bound.Connect(IPAddress.Parse(remoteHostName.DisplayName), int.Parse(remoteServiceName)));
        }

        public IAsyncOperation<IOutputStream> GetOutputStreamAsync(HostName remoteHostName, string remoteServiceName)
        {
            return AsyncInfo.Run<IOutputStream>(async token => new DatagramOutputStream(Bound.Client, new IPEndPoint(IPAddress.Parse(remoteHostName.DisplayName), int.Parse(remoteServiceName))));
        }

        public void Dispose()
        {
            client?.Close();
        }

        private UdpClient Bound => client ?? Bind(0);

        private UdpClient Bind(int port)
        {
            client = new UdpClient(new IPEndPoint(IPAddress.Loopback, port));
            _ = ReceiveAsync(client);
            return client;
        }

        /// <summary>
        /// Ends when the socket is closed. A socket error (the port unreachable message answering
        /// an earlier send) does not stop the receiving.
        /// </summary>
        private async Task ReceiveAsync(UdpClient receiver)
        {
            while (true)
            {
                try
                {
                    var result = await receiver.ReceiveAsync();
                    MessageReceived?.Invoke(this, new DatagramSocketMessageReceivedEventArgs(result));
                }
                catch (SocketException)
                {
                }
            }
        }
    }

    public sealed class DatagramSocketMessageReceivedEventArgs
    {
        private readonly byte[] data;

        internal DatagramSocketMessageReceivedEventArgs(UdpReceiveResult result)
        {
            data = result.Buffer;
            RemoteAddress = new HostName(result.RemoteEndPoint.Address.ToString());
        }

        public HostName RemoteAddress { get; }

        public DataReader GetDataReader()
        {
            return new DataReader(data);
        }
    }

    internal sealed class DatagramOutputStream : IOutputStream
    {
        private readonly Socket socket;
        private readonly IPEndPoint remoteEndPoint;

        internal DatagramOutputStream(Socket socket, IPEndPoint remoteEndPoint)
        {
            this.socket = socket;
            this.remoteEndPoint = remoteEndPoint;
        }

        /// <summary>
        /// Sends the buffer as one datagram.
        /// </summary>
        public IAsyncOperation<uint> WriteAsync(IBuffer buffer)
        {
            return AsyncInfo.Run(async token => (uint)socket.SendTo(buffer.ToArray(), remoteEndPoint));
        }

        public void Dispose()
        {
        }
    }
}
