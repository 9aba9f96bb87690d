/*
 * Gives tests a listening app end for the service. The constructor picks a free loopback port,
 * publishes it in PROGRAM_APPSERVICE_PORT and starts an AppServiceListener. Its connection
 * callback stores the connection, hooks a request handler and then sets connected. Callbacks are
 * added on the listener's threads while tests take them, hence the blocking collection.
 */
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Windows.ApplicationModel.AppService;
using Windows.Foundation.Collections;

namespace Tests
{
    /// <summary>
    /// Plays the app: takes the service's connection, records the callbacks it receives
    /// (name and first parameter) and answers each of them.
    /// </summary>
    internal sealed class AppSide : IDisposable
    {
        private readonly AppServiceListener listener;
        /// <summary>
        /// Set only after the request handler is attached, so no request is missed once
        /// WaitConnected returns true.
        /// </summary>
        private readonly ManualResetEventSlim connected = new ManualResetEventSlim();

        public AppSide()
        {
            var port = new TcpListener(IPAddress.Loopback, 0);
            port.Start();
            Environment.SetEnvironmentVariable("PROGRAM_APPSERVICE_PORT", ((IPEndPoint)port.LocalEndpoint).Port.ToString());
            port.Stop();
            listener = new AppServiceListener();
            listener.Start(details =>
            {
                Connection = details.AppServiceConnection;
                Connection.RequestReceived += async (sender, args) =>
                {
                    var message = args.Request.Message;
                    // A call of OnIncomingCallStatusChanged with "RINGING" is recorded as
                    // "OnIncomingCallStatusChanged RINGING"; a call without Parameter0 is recorded
                    // as the bare method name.
                    Callbacks.Add((string)message["MethodName"] + (message.ContainsKey("Parameter0") ? " " + message["Parameter0"] : string.Empty));
                    // Every request is answered with an empty ValueSet whatever the method, so no
                    // callback hands a value back to the service.
                    await args.Request.SendResponseAsync(new ValueSet());
                };
                connected.Set();
            });
        }

        public AppServiceConnection Connection { get; private set; }

        public BlockingCollection<string> Callbacks { get; } = new BlockingCollection<string>();

        /// <summary>
        /// Returns false if no connection arrived within 10 s.
        /// </summary>
        public bool WaitConnected() => connected.Wait(10000);

        public void Dispose() => listener.Stop();
    }
}
