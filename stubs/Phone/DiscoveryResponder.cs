// Stand-in for the phone: it answers the PC's UDP discovery on the loopback address. Every request
// it can read gets this phone's id, name and ports, sent to the PC's receiving port at the address
// the request came from (the PC keeps the answers from the phone it looks for).
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Quavilor.ValnoRia.Connection.Udp;
using Quavilor.ValnoRia.Settings;
using Quavilor.ValnoRia.Settings.Authentication;

namespace Phone
{
    public sealed class DiscoveryResponder : IDisposable
    {
        private readonly PhoneDevice phone;
        private readonly UdpClient client = new UdpClient(new IPEndPoint(IPAddress.Loopback, ValnoRiaSettings.NetWorkAdvertisingPortNumber));
        private bool disposed;

        public DiscoveryResponder(PhoneDevice phone)
        {
            this.phone = phone;
            _ = AnswerAsync();
        }

        private async Task AnswerAsync()
        {
            while (true)
            {
                UdpReceiveResult received;
                try
                {
                    received = await client.ReceiveAsync();
                }
                catch (Exception) when (disposed)
                {
                    return;
                }

                var request = UdpAdvertisingMessage.Create(received.Buffer);
                if (request == null)
                {
                    continue;
                }

                var answer = new UdpAdvertisingMessage(phone.DeviceId, request.DeviceId, phone.DeviceName)
                {
                    PortNumber = phone.AuthenticationPort,
                    NotificationPortNumber = phone.NotificationPort,
                    DeviceType = ((int)DeviceKind.Phone).ToString(),
                };
                var data = answer.ToEncryptedBytes();
                await client.SendAsync(data, data.Length, new IPEndPoint(received.RemoteEndPoint.Address, ValnoRiaSettings.NetWorkReceivingPortNumber));
                Console.WriteLine("Discovered by : " + request.DeviceName);
            }
        }

        public void Dispose()
        {
            disposed = true;
            client.Close();
        }
    }
}
