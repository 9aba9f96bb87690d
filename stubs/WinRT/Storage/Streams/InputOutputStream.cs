// Stand-in for the WinRT input and output stream interfaces (Windows.Storage.Streams).
using System;
using Windows.Foundation;

namespace Windows.Storage.Streams
{
    public enum InputStreamOptions
    {
        None,
        Partial,
    }

    public enum ByteOrder
    {
        LittleEndian,
        BigEndian,
    }

    public interface IInputStream : IDisposable
    {
        /// <summary>
        /// Reads up to count bytes into buffer: with None, until count bytes or the end of the
        /// stream; with Partial, as soon as any bytes arrive.
        /// </summary>
        IAsyncOperation<IBuffer> ReadAsync(IBuffer buffer, uint count, InputStreamOptions options);
    }

    public interface IOutputStream : IDisposable
    {
        IAsyncOperation<uint> WriteAsync(IBuffer buffer);
    }
}
