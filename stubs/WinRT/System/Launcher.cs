// Stand-in for the shell's launcher (the shell is a host program): a launched URI is written to
// standard output and reported as launched.
using System;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading.Tasks;
using Windows.Foundation;

namespace Windows.System
{
    public static class Launcher
    {
        public static IAsyncOperation<bool> LaunchUriAsync(Uri uri)
        {
            Console.WriteLine("Launcher: " + uri.OriginalString);
            return AsyncInfo.Run(token => Task.FromResult(true));
        }
    }
}
