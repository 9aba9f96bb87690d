/*
 * Runs both ends of the app-service channel in one process. An AppServiceListener takes the
 * incoming connection and wraps it as the app's channel, while a channel created by service and
 * package name connects to it. Each side registers an object whose public methods the other side
 * then calls by name, with typed parameters and results. Each test first calls UseFreePort so that
 * both ends agree on a free loopback port.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Quavilor.ApplicationModel.AppService;
using Windows.ApplicationModel.AppService;
using Xunit;

namespace Tests
{
    public class AppServiceTests
    {
        public class Service
        {
            public List<string> Split(string text, int count)
            {
                return new List<string>(text.Split(new[] { ' ' }, count));
            }
        }

        public class App
        {
            public readonly ManualResetEventSlim Locked = new ManualResetEventSlim();

            public long Counted { get; private set; }

            public void OnSessionLocked(long count)
            {
                Counted = count;
                Locked.Set();
            }
        }

        /// <summary>
        /// Binding port 0 lets the OS choose a free loopback port. Its number is stored in
        /// PROGRAM_APPSERVICE_PORT for both ends, and the port is released again before the
        /// listener uses it.
        /// </summary>
        private static void UseFreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Environment.SetEnvironmentVariable("PROGRAM_APPSERVICE_PORT", ((IPEndPoint)listener.LocalEndpoint).Port.ToString());
            listener.Stop();
        }

        [Fact]
        public async Task CallsByNameGoBothWaysWithTheirTypes()
        {
            UseFreePort();
            var app = new App();
            AppCommunication appChannel = null;
            var activated = new ManualResetEventSlim();
            var listener = new AppServiceListener();
            // The callback runs when the service side connects, so activated lets the test wait
            // until appChannel is set before calling through it.
            listener.Start(details =>
            {
                appChannel = AppCommunication.CreateChannel(details.AppServiceConnection);
                appChannel.AddCallbackInstance(app);
                activated.Set();
            });
            try
            {
                var channel = AppCommunication.CreateChannel("ServiceName", "PackageFamily");
                channel.AddCallbackInstance(new Service());
                await channel.ConnectAppServiceAsync();
                Assert.Equal(AppServiceConnectionStatus.Success, channel.AppServiceStatus);
                Assert.True(activated.Wait(5000));

                // With count 2, Split stops after the first space, so "a b c" gives "a" and "b c";
                // the result shows that the string, the int and the returned list all crossed the
                // channel intact.
                var words = appChannel.RunMethod<List<string>>(null, "Split", "a b c", 2);
                Assert.Equal(new List<string> { "a", "b c" }, words);

                // 7L is a long, to match the long parameter of OnSessionLocked; that method
                // returns nothing, so object is asked for and the result is ignored.
                channel.RunMethod<object>(null, "OnSessionLocked", 7L);
                Assert.True(app.Locked.Wait(5000));
                Assert.Equal(7L, app.Counted);

                var closed = new ManualResetEventSlim();
                channel.ChannelClosed += (sender, args) => closed.Set();
                // Stopping the service from the app's channel must close the other end, which the
                // test sees through ChannelClosed.
                appChannel.StopAppService();
                Assert.True(closed.Wait(5000));
            }
            finally
            {
                listener.Stop();
            }
        }

        [Fact]
        public async Task WithNobodyListeningTheChannelFailsAndCallsReturnTheDefault()
        {
            // No listener is started in this test, so nothing answers on the chosen port.
            UseFreePort();
            var channel = AppCommunication.CreateChannel("ServiceName", "PackageFamily");
            var failed = false;
            channel.CommunicationFailed += (sender, args) => failed = true;

            await channel.ConnectAppServiceAsync();

            Assert.Equal(AppServiceConnectionStatus.AppServiceUnavailable, channel.AppServiceStatus);
            // The first argument is the value RunMethod returns when the call can't be made; the
            // test expects "none" back and CommunicationFailed raised.
            Assert.Equal("none", channel.RunMethod<object>("none", "OnSessionLocked", 1L));
            Assert.True(failed);
        }
    }
}
