// Stand-in for Windows.Storage.Streams.DataReader: bytes loaded from an input stream (or from a
// received datagram) wait in memory until they are read. Disposing the reader closes a stream that
// was not detached.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading.Tasks;
using Windows.Foundation;

namespace Windows.Storage.Streams
{
    public sealed class DataReader : IDisposable
    {
        private readonly List<byte> unconsumed = new List<byte>();
        private IInputStream inputStream;

        public DataReader(IInputStream inputStream)
        {
            this.inputStream = inputStream;
        }

        internal DataReader(byte[] data)
        {
            unconsumed.AddRange(data);
        }

        public InputStreamOptions InputStreamOptions { get; set; }

        // Only bytes are read, whose order it does not change.
        public ByteOrder ByteOrder { get; set; }

        public uint UnconsumedBufferLength => (uint)unconsumed.Count;

        public DataReaderLoadOperation LoadAsync(uint count)
        {
            return new DataReaderLoadOperation(AsyncInfo.Run(async token =>
            {
                var buffer = await inputStream.ReadAsync(new Buffer(count), count, InputStreamOptions);
                unconsumed.AddRange(buffer.ToArray());
                return buffer.Length;
            }));
        }

        public void ReadBytes(byte[] value)
        {
            unconsumed.CopyTo(0, value, 0, value.Length);
            unconsumed.RemoveRange(0, value.Length);
        }

        public IInputStream DetachStream()
        {
            var stream = inputStream;
            inputStream = null;
            return stream;
        }

        public void Dispose()
        {
            inputStream?.Dispose();
        }
    }

    /// <summary>
    /// A load of the reader or a store of the writer: the count of bytes, and a cancel.
    /// </summary>
    public abstract class DataStreamOperation : IAsyncOperation<uint>, ITaskAsyncInfo<uint>
    {
        private readonly IAsyncOperation<uint> operation;

        internal DataStreamOperation(IAsyncOperation<uint> operation)
        {
            this.operation = operation;
        }

        Task<uint> ITaskAsyncInfo<uint>.Task => operation.AsTask();

        public void Cancel()
        {
            operation.Cancel();
        }
    }

    public sealed class DataReaderLoadOperation : DataStreamOperation
    {
        internal DataReaderLoadOperation(IAsyncOperation<uint> operation)
            : base(operation)
        {
        }
    }
}
