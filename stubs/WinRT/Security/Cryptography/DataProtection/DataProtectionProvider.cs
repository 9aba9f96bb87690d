// Stand-in for Windows.Security.Cryptography.DataProtection on the framework's data protection
// (ProtectedData): data is protected for the current user, whatever descriptor is given, and only
// that user can unprotect it.
using System.Runtime.InteropServices.WindowsRuntime;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Storage.Streams;

namespace Windows.Security.Cryptography.DataProtection
{
    public sealed class DataProtectionProvider
    {
        public DataProtectionProvider(string protectionDescriptor)
        {
        }

        public IAsyncOperation<IBuffer> ProtectAsync(IBuffer data)
        {
            return AsyncInfo.Run(token => Task.Run(() => ProtectedData.Protect(data.ToArray(), null, DataProtectionScope.CurrentUser).AsBuffer()));
        }

        public IAsyncOperation<IBuffer> UnprotectAsync(IBuffer data)
        {
            return AsyncInfo.Run(token => Task.Run(() => ProtectedData.Unprotect(data.ToArray(), null, DataProtectionScope.CurrentUser).AsBuffer()));
        }
    }
}
