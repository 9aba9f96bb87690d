// Stand-in for the WinRT random-access stream of a file: it writes to a framework FileStream.
using System;
using System.IO;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Foundation;

namespace Windows.Storage.Streams
{
    public interface IRandomAccessStream : IDisposable
    {
        IAsyncOperation<uint> WriteAsync(IBuffer buffer);

        IAsyncOperation<bool> FlushAsync();
    }

    internal sealed class RandomAccessStream : IRandomAccessStream
    {
        private readonly FileStream stream;

        internal RandomAccessStream(FileStream stream)
        {
            this.stream = stream;
        }

        public IAsyncOperation<uint> WriteAsync(IBuffer buffer)
        {
            return AsyncInfo.Run(async token =>
            {
                await stream.WriteAsync(((Buffer)buffer).Data, 0, (int)buffer.Length, token);
                return buffer.Length;
            });
        }

        public IAsyncOperation<bool> FlushAsync()
        {
            return AsyncInfo.Run(async token =>
            {
                await stream.FlushAsync(token);
                return true;
            });
        }

        public void Dispose()
        {
            stream.Dispose();
        }
    }
}
