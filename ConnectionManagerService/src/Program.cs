/*
 * Starts the log and connects an app-service channel that routes calls to ChildService.Instance.
 * It then blocks the main thread until the channel reports that it has closed.
 */
using System;
using System.Threading;
using Quavilor.ApplicationModel.AppService;
using Quavilor.Foundation.Diagnostics;
using Windows.ApplicationModel.AppService;

namespace ConnectionManagerService
{
    /// <summary>
    /// Registers the service on the app-service channel to the app and runs until the channel
    /// closes.
    /// </summary>
    internal static class Program
    {
        private static void Main()
        {
            LogManager.Instance.Start("ValnoRiaConnectionManagerService_Channel");

            var closed = new ManualResetEventSlim();
            var channel = AppCommunication.CreateChannel("ConnectionManagerService", "Program");
            channel.AddCallbackInstance(ChildService.Instance);
            // The close handler is attached before connecting, so a close that comes soon after
            // the connection still releases the wait.
            channel.ChannelClosed += (sender, args) => closed.Set();
            channel.ConnectAppServiceAsync().Wait();

            Console.WriteLine("App service : " + channel.AppServiceStatus);
            // On any other status Main returns at once and the process ends; the status is only
            // printed.
            if (channel.AppServiceStatus == AppServiceConnectionStatus.Success)
            {
                closed.Wait();
            }
        }
    }
}
