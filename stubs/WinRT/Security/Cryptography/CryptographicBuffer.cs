// Stand-in for Windows.Security.Cryptography on the framework's cryptography.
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
    }
}
