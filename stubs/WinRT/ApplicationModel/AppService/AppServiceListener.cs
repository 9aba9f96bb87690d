// Stand-in for the broker's side that hands the app each app-service connection a desktop program
// opens: it listens on the loopback port of AppServiceConnection and gives the app the connection,
// as the app's background activation would.
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace Windows.ApplicationModel.AppService
{
    public sealed class AppServiceTriggerDetails
    {
        internal AppServiceTriggerDetails(AppServiceConnection appServiceConnection)
        {
            AppServiceConnection = appServiceConnection;
        }

        public AppServiceConnection AppServiceConnection { get; }
    }

    public sealed class AppServiceListener
    {
        private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, AppServiceConnection.Port);

        public void Start(Action<AppServiceTriggerDetails> activated)
        {
            listener.Start();
            Task.Run(async () =>
            {
                while (true)
                {
                    var tcpClient = await listener.AcceptTcpClientAsync();
                    var connection = new AppServiceConnection();
                    connection.Accept(tcpClient);
                    activated(new AppServiceTriggerDetails(connection));
                    connection.Start(tcpClient);
                }
            });
        }

        public void Stop()
        {
            listener.Stop();
        }
    }
}
