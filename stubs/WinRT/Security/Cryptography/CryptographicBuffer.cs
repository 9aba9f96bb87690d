// Stand-in for Windows.Security.Cryptography on the framework's cryptography.
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Security.Cryptography;
using Windows.Storage.Streams;

namespace Windows.Security.Cryptography
{
    public static class CryptographicBuffer
    {
        public static IBuffer GenerateRandom(uint length)
        {
            var data = new byte[length];
            using (var random = RandomNumberGenerator.Create())
            {
                random.GetBytes(data);
            }

            return data.AsBuffer();
        }

        public static IBuffer CreateFromByteArray(byte[] value)
        {
            return ((byte[])value.Clone()).AsBuffer();
        }

        public static void CopyToByteArray(IBuffer buffer, out byte[] value)
        {
            value = buffer.ToArray();
        }

        /// <summary>
        /// True when both buffers have the same length and the same bytes.
        /// </summary>
        public static bool Compare(IBuffer object1, IBuffer object2)
        {
            return object1.ToArray().SequenceEqual(object2.ToArray());
        }
    }
}
