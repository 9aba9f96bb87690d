// Stand-in for the WinRT buffer and the bridge between it and byte arrays
// (System.Runtime.WindowsRuntime): a buffer holds a framework byte array.
using System;
using Windows.Storage.Streams;

namespace Windows.Storage.Streams
{
    public interface IBuffer
    {
        uint Capacity { get; }

        uint Length { get; set; }
    }

    public sealed class Buffer : IBuffer
    {
        public Buffer(uint capacity)
        {
            Data = new byte[capacity];
        }

        internal Buffer(byte[] data)
        {
            Data = data;
            Length = (uint)data.Length;
        }

        internal byte[] Data { get; }

        public uint Capacity => (uint)Data.Length;

        /// <summary>
        /// Length is not checked against Capacity here, while the platform's buffer rejects a
        /// length above its capacity.
        /// </summary>
        public uint Length { get; set; }
    }
}

namespace System.Runtime.InteropServices.WindowsRuntime
{
    public static class WindowsRuntimeBufferExtensions
    {
        public static IBuffer AsBuffer(this byte[] source)
        {
            return new global::Windows.Storage.Streams.Buffer(source);
        }

        public static byte[] ToArray(this IBuffer source)
        {
            var array = new byte[source.Length];
            Array.Copy(((global::Windows.Storage.Streams.Buffer)source).Data, array, array.Length);
            return array;
        }

        public static void CopyTo(this IBuffer source, uint sourceIndex, byte[] destination, int destinationIndex, int count)
        {
            Array.Copy(((global::Windows.Storage.Streams.Buffer)source).Data, sourceIndex, destination, destinationIndex, count);
        }
    }
}
