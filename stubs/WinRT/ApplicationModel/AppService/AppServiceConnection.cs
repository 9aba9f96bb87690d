// Stand-in for the app-service broker between the desktop programs and the app: a connection is a
// loopback TCP link to the port named by PROGRAM_APPSERVICE_PORT (default 50300), where the app's
// stand-in listens (AppServiceListener). Each message is a ValueSet whose values keep their exact
// CLR types on the way.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Runtime.Serialization;
using System.Threading;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Foundation.Collections;

namespace Windows.ApplicationModel.AppService
{
    /// <summary>
    /// Fewer values than the Windows enum, which also has statuses such as AppNotInstalled and
    /// AppUnavailable; here a refused connect is the only failure reported.
    /// </summary>
    public enum AppServiceConnectionStatus
    {
        Success,
        AppServiceUnavailable,
        Unknown,
    }

    public enum AppServiceResponseStatus
    {
        Success,
        Failure,
    }

    public enum AppServiceClosedStatus
    {
        Completed,
        Canceled,
        ResourceLimitsExceeded,
        Unknown,
    }

    public sealed class AppServiceConnection : IDisposable
    {
        private const string PortVariable = "PROGRAM_APPSERVICE_PORT";
        private const int DefaultPort = 50300;

        private static readonly DataContractSerializer Serializer = new DataContractSerializer(typeof(Dictionary<string, object>),
            new[] { typeof(Dictionary<string, object>), typeof(string[]), typeof(int[]), typeof(long[]), typeof(bool[]), typeof(double[]), typeof(Guid[]) });

        private readonly ConcurrentDictionary<int, TaskCompletionSource<ValueSet>> pendingRequests = new ConcurrentDictionary<int, TaskCompletionSource<ValueSet>>();
        private readonly object writeLock = new object();
        private TcpClient client;
        private Stream stream;
        private int lastRequestId;
        private bool disposed;

        public string AppServiceName { get; set; }

        public string PackageFamilyName { get; set; }

        public event TypedEventHandler<AppServiceConnection, AppServiceRequestReceivedEventArgs> RequestReceived;

        public event TypedEventHandler<AppServiceConnection, AppServiceClosedEventArgs> ServiceClosed;

        internal static int Port
        {
            get
            {
                int port;
                return int.TryParse(Environment.GetEnvironmentVariable(PortVariable), out port) ? port : DefaultPort;
            }
        }

        public IAsyncOperation<AppServiceConnectionStatus> OpenAsync()
        {
            // The token is not used, so cancelling the operation does not stop the connect, unlike
            // Windows.
            return AsyncInfo.Run(async token =>
            {
                var tcpClient = new TcpClient();
                try
                {
                    await tcpClient.ConnectAsync(IPAddress.Loopback, Port);
                }
                catch (SocketException)
                {
                    tcpClient.Close();
                    return AppServiceConnectionStatus.AppServiceUnavailable;
                }

                Start(tcpClient);
                Write(new Dictionary<string, object> { { "Kind", "Open" }, { "AppServiceName", AppServiceName }, { "PackageFamilyName", PackageFamilyName } });
                return AppServiceConnectionStatus.Success;
            });
        }

        public IAsyncOperation<AppServiceResponse> SendMessageAsync(ValueSet message)
        {
            return AsyncInfo.Run(async token =>
            {
                var id = Interlocked.Increment(ref lastRequestId);
                var reply = new TaskCompletionSource<ValueSet>(TaskCreationOptions.RunContinuationsAsynchronously);
                pendingRequests[id] = reply;
                using (token.Register(() => reply.TrySetCanceled()))
                {
                    try
                    {
                        Write(new Dictionary<string, object> { { "Kind", "Request" }, { "Id", id }, { "Message", new Dictionary<string, object>(message) } });
                        return new AppServiceResponse(await reply.Task, AppServiceResponseStatus.Success);
                    }
                    catch (IOException)
                    {
                        return new AppServiceResponse(null, AppServiceResponseStatus.Failure);
                    }
                    finally
                    {
                        pendingRequests.TryRemove(id, out reply);
                    }
                }
            });
        }

        public void Dispose()
        {
            disposed = true;
            client?.Close();
        }

        internal void Start(TcpClient tcpClient)
        {
            client = tcpClient;
            stream = tcpClient.GetStream();
            Task.Factory.StartNew(ReadMessages, TaskCreationOptions.LongRunning);
        }

        internal void Accept(TcpClient tcpClient)
        {
            client = tcpClient;
            stream = tcpClient.GetStream();
            var envelope = Read();
            AppServiceName = (string)envelope["AppServiceName"];
            PackageFamilyName = (string)envelope["PackageFamilyName"];
        }

        internal void Write(Dictionary<string, object> envelope)
        {
            using (var data = new MemoryStream())
            {
                Serializer.WriteObject(data, envelope);
                lock (writeLock)
                {
                    stream.Write(BitConverter.GetBytes((int)data.Length), 0, 4);
                    data.WriteTo(stream);
                    stream.Flush();
                }
            }
        }

        private Dictionary<string, object> Read()
        {
            var length = BitConverter.ToInt32(ReadBytes(4), 0);
            using (var data = new MemoryStream(ReadBytes(length)))
            {
                return (Dictionary<string, object>)Serializer.ReadObject(data);
            }
        }

        private byte[] ReadBytes(int count)
        {
            var bytes = new byte[count];
            for (int offset = 0; offset < count;)
            {
                var read = stream.Read(bytes, offset, count - offset);
                if (read == 0)
                {
                    throw new EndOfStreamException();
                }

                offset += read;
            }

            return bytes;
        }

        private static ValueSet ToValueSet(object message)
        {
            var valueSet = new ValueSet();
            foreach (var item in (Dictionary<string, object>)message)
            {
                valueSet.Add(item);
            }

            return valueSet;
        }

        private void ReadMessages()
        {
            try
            {
                while (true)
                {
                    var envelope = Read();
                    switch ((string)envelope["Kind"])
                    {
                        case "Request":
                            var request = new AppServiceRequest(this, (int)envelope["Id"], ToValueSet(envelope["Message"]));
                            Task.Run(() => RequestReceived?.Invoke(this, new AppServiceRequestReceivedEventArgs(request)));
                            break;
                        case "Response":
                            TaskCompletionSource<ValueSet> reply;
                            if (pendingRequests.TryGetValue((int)envelope["Id"], out reply))
                            {
                                reply.TrySetResult(ToValueSet(envelope["Message"]));
                            }

                            break;
                    }
                }
            }
            catch (Exception)
            {
                foreach (var reply in pendingRequests.Values)
                {
                    reply.TrySetException(new IOException("The app service connection is closed."));
                }

                // Every ending, even a read or deserialization error, is reported as Completed;
                // the enum's Canceled, ResourceLimitsExceeded and Unknown are never given here.
                if (!disposed)
                {
                    ServiceClosed?.Invoke(this, new AppServiceClosedEventArgs(AppServiceClosedStatus.Completed));
                }
            }
        }
    }

    public sealed class AppServiceRequest
    {
        private readonly AppServiceConnection connection;
        private readonly int id;

        internal AppServiceRequest(AppServiceConnection connection, int id, ValueSet message)
        {
            this.connection = connection;
            this.id = id;
            Message = message;
        }

        public ValueSet Message { get; }

        public IAsyncOperation<AppServiceResponseStatus> SendResponseAsync(ValueSet message)
        {
            return AsyncInfo.Run(token =>
            {
                try
                {
                    connection.Write(new Dictionary<string, object> { { "Kind", "Response" }, { "Id", id }, { "Message", new Dictionary<string, object>(message) } });
                    return Task.FromResult(AppServiceResponseStatus.Success);
                }
                catch (IOException)
                {
                    return Task.FromResult(AppServiceResponseStatus.Failure);
                }
            });
        }
    }

    public sealed class AppServiceResponse
    {
        internal AppServiceResponse(ValueSet message, AppServiceResponseStatus status)
        {
            Message = message;
            Status = status;
        }

        public ValueSet Message { get; }

        public AppServiceResponseStatus Status { get; }
    }

    public sealed class AppServiceRequestReceivedEventArgs
    {
        internal AppServiceRequestReceivedEventArgs(AppServiceRequest request)
        {
            Request = request;
        }

        public AppServiceRequest Request { get; }
    }

    public sealed class AppServiceClosedEventArgs
    {
        internal AppServiceClosedEventArgs(AppServiceClosedStatus status)
        {
            Status = status;
        }

        public AppServiceClosedStatus Status { get; }
    }
}
