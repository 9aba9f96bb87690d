// Stand-in for the CopyTo overloads of System.Runtime.WindowsRuntime's buffer extensions that copy
// into a buffer (from a buffer, or from a byte array); the rest of the bridge is in
// Storage/Streams/Buffer.cs.
using Windows.Storage.Streams;

namespace System.Runtime.InteropServices.WindowsRuntime
{
    public static class WindowsRuntimeBufferCopyExtensions
    {
        public static void CopyTo(this IBuffer source, uint sourceIndex, IBuffer destination, uint destinationIndex, uint count)
        {
            Array.Copy(((global::Windows.Storage.Streams.Buffer)source).Data, sourceIndex, ((global::Windows.Storage.Streams.Buffer)destination).Data, destinationIndex, count);
        }

        public static void CopyTo(this byte[] source, int sourceIndex, IBuffer destination, uint destinationIndex, int count)
        {
            Array.Copy(source, sourceIndex, ((global::Windows.Storage.Streams.Buffer)destination).Data, destinationIndex, count);
        }
    }
}
