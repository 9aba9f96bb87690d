// Stand-in for the phone: the notification channel (TCP on the loopback address). The PC
// connects; each frame (total length, type, payload length, payload) carries a JSON command
// encrypted with the session key of the last authentication, AES-CBC from authentication version
// 13 and AES-CTR below, as the PC chooses. It answers the PC's handshake with its own (unless told
// not to), answers each keep-alive with one, prints each command it receives, decrypted, and sends
// the JSON commands it is given.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Quavilor.Data.Json;
using Quavilor.ValnoRia.Notification.Data;
using Quavilor.ValnoRia.Notification.DataContracts;
using Quavilor.ValnoRia.Security.Cipher;
using Quavilor.ValnoRia.Version;

namespace Phone
{
    public sealed class NotificationChannel : IDisposable
    {
        private static readonly int Version = AuthenticationVersion.Create().GetPCVersion();

        private readonly PhoneDevice phone;
        private readonly TcpListener listener;
        private readonly bool answerHandshake;
        private NetworkStream stream;
        private bool disposed;

        public NotificationChannel(PhoneDevice phone, bool answerHandshake)
        {
            this.phone = phone;
            this.answerHandshake = answerHandshake;
            listener = new TcpListener(IPAddress.Loopback, phone.NotificationPort);
            listener.Start();
            _ = AcceptAsync();
        }

        public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

        /// <summary>
        /// Each command received, decrypted.
        /// </summary>
        public event Action<string> Received;

        private SessionCipher Cipher => Version >= 13 ? (SessionCipher)new AesCbcPkcs5PaddingCipher(phone.SessionKey) : new AesCtrNoPaddingCipher(phone.SessionKey);

        private async Task AcceptAsync()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = await listener.AcceptTcpClientAsync();
                }
                catch (Exception) when (disposed)
                {
                    return;
                }

                Console.WriteLine("PC connected : notification channel");
                _ = ReceiveAsync(client);
            }
        }

        private async Task ReceiveAsync(TcpClient client)
        {
            var clientStream = client.GetStream();
            stream = clientStream;
            try
            {
                byte[] head;
                while ((head = await ReadAsync(clientStream, 2)) != null)
                {
                    if (head[0] == 0xFF && (head[1] == 0xFD || head[1] == 0xFE))
                    {
                        await clientStream.WriteAsync(new byte[] { 0xFF, 0xFD }, 0, 2);
                        continue;
                    }

                    var length = head.Concat(await ReadAsync(clientStream, 2)).ToArray();
                    var total = length[0] << 24 | length[1] << 16 | length[2] << 8 | length[3];
                    var rest = await ReadAsync(clientStream, total - 4);
                    var json = Encoding.UTF8.GetString(Cipher.DecryptData(rest.Skip(6).ToArray()));
                    Console.WriteLine("Received : " + json);
                    Received?.Invoke(json);
                    if (answerHandshake && JsonDataSerializer.Deserialize<FlowMessage>(json).Cmd == nameof(FlowCommandType.RecvHandshakeCommand))
                    {
                        await Send(JsonDataSerializer.Serialize(new FlowMessage { Cmd = nameof(FlowCommandType.RecvHandshakeCommand), Body = new FlowMessageBody() }));
                    }
                }
            }
            catch (IOException)
            {
            }
            catch (ObjectDisposedException)
            {
            }

            client.Close();
            Console.WriteLine("PC disconnected : notification channel");
        }

        internal static async Task<byte[]> ReadAsync(NetworkStream stream, int count)
        {
            var data = new byte[count];
            var read = 0;
            while (read < count)
            {
                var received = await stream.ReadAsync(data, read, count - read);
                if (received == 0)
                {
                    return null;
                }

                read += received;
            }

            return data;
        }

        /// <summary>
        /// Sends one JSON command to the PC connected last, as one write.
        /// </summary>
        public async Task Send(string json)
        {
            var payload = Cipher.EncryptData(Encoding.UTF8.GetBytes(json));
            var frame = BigEndian(10 + payload.Length).Concat(new byte[] { 0, 1 }).Concat(BigEndian(payload.Length)).Concat(payload).ToArray();
            await stream.WriteAsync(frame, 0, frame.Length);
            Console.WriteLine("Sent : " + json);
        }

        private static byte[] BigEndian(int value)
        {
            return new[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value };
        }

        public void Dispose()
        {
            disposed = true;
            listener.Stop();
            stream?.Close();
        }
    }
}
