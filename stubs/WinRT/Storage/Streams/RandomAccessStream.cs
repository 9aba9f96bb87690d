// Stand-in for the WinRT random-access stream of a file: it reads and writes a framework FileStream.
using System;
using System.IO;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Foundation;

namespace Windows.Storage.Streams
{
    public interface IRandomAccessStream : IInputStream, IOutputStream
    {
        /// <summary>
        /// Size can only be read here, while the platform's stream also lets it be set.
        /// </summary>
        ulong Size { get; }

        IAsyncOperation<bool> FlushAsync();
    }

    internal sealed class RandomAccessStream : IRandomAccessStream
    {
        private readonly FileStream stream;

        internal RandomAccessStream(FileStream stream)
        {
            this.stream = stream;
        }

        public ulong Size => (ulong)stream.Length;

        public IAsyncOperation<IBuffer> ReadAsync(IBuffer buffer, uint count, InputStreamOptions options)
        {
            return AsyncInfo.Run(async token =>
            {
                var data = ((Buffer)buffer).Data;
                var read = 0;
                do
                {
                    var received = await stream.ReadAsync(data, read, (int)count - read, token);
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
