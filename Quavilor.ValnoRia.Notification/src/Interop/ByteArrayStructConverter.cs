using System.Runtime.InteropServices;

namespace Quavilor.Interop
{
    /// <summary>
    /// Copies a structure to and from the bytes of its marshalled layout.
    /// </summary>
    public static class ByteArrayStructConverter
    {
        /// <summary>
        /// Reads the structure from the start of the bytes.
        /// </summary>
        public static T FromByteArray<T>(byte[] bytes) where T : struct
        {
            var handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
            try
            {
                return (T)Marshal.PtrToStructure(handle.AddrOfPinnedObject(), typeof(T));
            }
            finally
            {
                handle.Free();
            }
        }

        public static byte[] ToByteArray<T>(T structure) where T : struct
        {
            var bytes = new byte[Marshal.SizeOf(typeof(T))];
            var handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
            try
            {
                Marshal.StructureToPtr(structure, handle.AddrOfPinnedObject(), false);
                return bytes;
            }
            finally
            {
                handle.Free();
            }
        }
    }
}
