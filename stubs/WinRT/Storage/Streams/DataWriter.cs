// Stand-in for Windows.Storage.Streams.DataWriter: written bytes wait in memory until StoreAsync
// hands them to the output stream. Disposing the writer closes a stream that was not detached.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Foundation;

namespace Windows.Storage.Streams
{
    public sealed class DataWriter : IDisposable
    {
        private readonly List<byte> unstored = new List<byte>();
        private IOutputStream outputStream;

        public DataWriter(IOutputStream outputStream)
        {
            this.outputStream = outputStream;
        }

        public void WriteBytes(byte[] value)
        {
            unstored.AddRange(value);
        }

        public DataWriterStoreOperation StoreAsync()
        {
            var data = unstored.ToArray();
            unstored.Clear();
            return new DataWriterStoreOperation(outputStream.WriteAsync(data.AsBuffer()));
        }

        public IOutputStream DetachStream()
        {
            var stream = outputStream;
            outputStream = null;
            return stream;
        }

        public void Dispose()
        {
            outputStream?.Dispose();
        }
    }

    public sealed class DataWriterStoreOperation : DataStreamOperation
    {
        internal DataWriterStoreOperation(IAsyncOperation<uint> operation)
            : base(operation)
        {
        }
    }
}
