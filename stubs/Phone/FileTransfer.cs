// Stand-in for the phone: its side of file transfer. It connects to the socket servers the PC
// announces (file, connection check, clipboard; the check socket is kept open and silent),
// answers the PC's transfer start and completed commands, receives the bytes of each file the PC
// shares (AES-CTR with the first half of the session key and the file's IV) into a folder of its
// own, answers each text or URL the PC shares, and sends a file to the PC the same way when told.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading.Tasks;
using Quavilor.Data.Json;
using Quavilor.ValnoRia.Notification.Data;
using Quavilor.ValnoRia.Notification.DataContracts;
using Quavilor.ValnoRia.Security.Cipher;

namespace Phone
{
    public sealed class FileTransfer
    {
        private readonly NotificationChannel channel;
        private readonly PhoneDevice phone;
        private readonly string folder;
        private readonly Dictionary<string, FileDataContract> incoming = new Dictionary<string, FileDataContract>();
        private readonly Dictionary<string, Task<bool>> receiving = new Dictionary<string, Task<bool>>();
        private readonly List<ShareContentsDataContract> outgoing = new List<ShareContentsDataContract>();
        private readonly Dictionary<string, string> outgoingPaths = new Dictionary<string, string>();
        private Task handling = Task.FromResult(0);
        private TcpClient fileSocket;
        private TcpClient checkSocket;
        private TcpClient clipboardSocket;

        public FileTransfer(NotificationChannel channel, PhoneDevice phone, string folder)
        {
            this.channel = channel;
            this.phone = phone;
            this.folder = folder;
            channel.Received += json => { lock (this) { handling = handling.ContinueWith(_ => Handle(JsonDataSerializer.Deserialize<FlowMessage>(json))).Unwrap(); } };
        }

        private async Task Handle(FlowMessage message)
        {
            try
            {
                switch (message.Cmd)
                {
                    case nameof(FlowCommandType.RecvShareStartCommand):
                        foreach (var content in message.Body.ShareContentsList)
                        {
                            if (content.ContentType == "TEXT" || content.ContentType == "URL")
                            {
                                await Send(FlowCommandType.RecvSocketTransferCompletedCommand, new FlowMessageBody { SocketTransferCompleted = new TransferCompletedDataContract { IsSuccess = true, ShareId = content.ShareId, RemainCount = -1 } });
                            }
                            else
                            {
                                incoming[content.ShareId] = content.FileInfoData;
                            }
                        }

                        break;
                    case nameof(FlowCommandType.RecvSocketServerOpenedCommand):
                        await Connect(message.Body.SocketServerInfo);
                        break;
                    case nameof(FlowCommandType.RecvSocketTransferStartCommand):
                        await TransferStarted(message.Body.SocketTransferStart);
                        break;
                    case nameof(FlowCommandType.RecvSocketTransferCompletedCommand):
                        await TransferCompleted(message.Body.SocketTransferCompleted);
                        break;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error : " + ex.GetBaseException().Message);
            }
        }

        private async Task Connect(SocketServerInfoDataContract server)
        {
            var client = new TcpClient();
            await client.ConnectAsync(server.Address, server.Port);
            Console.WriteLine("Connected : " + server.Type + " socket " + server.Address + ":" + server.Port);
            switch (server.Type)
            {
                case "FILE_SHARE":
                    fileSocket?.Close();
                    fileSocket = client;
                    break;
                case "FILE_SHARE_CONNECTION_CHECK":
                    checkSocket?.Close();
                    checkSocket = client;
                    if (outgoing.Any())
                    {
                        await SendTransferStart();
                    }

                    break;
                default:
                    clipboardSocket?.Close();
                    clipboardSocket = client;
                    break;
            }
        }

        private async Task TransferStarted(TransferStartDataContract start)
        {
            if (outgoingPaths.ContainsKey(start.ShareId))
            {
                var content = outgoing.First(c => c.ShareId == start.ShareId);
                var bytes = File.ReadAllBytes(outgoingPaths[start.ShareId]).Skip((int)start.Offset).ToArray();
                var encrypted = AesCtrNoPaddingCipher.Create(phone.SessionKey, content.FileInfoData.IvString, true).EncryptData(bytes);
                await fileSocket.GetStream().WriteAsync(encrypted, 0, encrypted.Length);
                outgoing.Remove(content);
                await Send(FlowCommandType.RecvSocketTransferCompletedCommand, new FlowMessageBody { SocketTransferCompleted = new TransferCompletedDataContract { IsSuccess = true, ShareId = start.ShareId, IsSend = true, RemainCount = outgoing.Count } });
                Console.WriteLine("File sent : " + outgoingPaths[start.ShareId]);
                return;
            }

            var file = incoming[start.ShareId];
            var stream = fileSocket.GetStream();
            receiving[start.ShareId] = Task.Run(async () =>
            {
                var data = new byte[file.FileSize];
                for (var read = 0; read < data.Length;)
                {
                    var received = await stream.ReadAsync(data, read, data.Length - read);
                    if (received == 0)
                    {
                        Console.WriteLine("File stopped : " + file.FileName);
                        return false;
                    }

                    read += received;
                }

                var path = Path.Combine(folder, file.FileName);
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllBytes(path, AesCtrNoPaddingCipher.Create(phone.SessionKey, file.IvString, true).DecryptData(data));
                Console.WriteLine("File received : " + path);
                return true;
            });
            await Send(FlowCommandType.RecvSocketTransferStartCommand, new FlowMessageBody { SocketTransferStart = new TransferStartDataContract { ShareId = start.ShareId, RemainCount = start.RemainCount } });
        }

        private async Task TransferCompleted(TransferCompletedDataContract completed)
        {
            if (!completed.IsSend)
            {
                if (outgoing.Any())
                {
                    await SendTransferStart();
                }

                return;
            }

            var received = completed.IsSuccess && await receiving[completed.ShareId];
            incoming.Remove(completed.ShareId);
            await Send(FlowCommandType.RecvSocketTransferCompletedCommand, new FlowMessageBody { SocketTransferCompleted = new TransferCompletedDataContract { IsSuccess = received, ShareId = completed.ShareId, RemainCount = incoming.Count } });
        }

        private Task SendTransferStart()
        {
            return Send(FlowCommandType.RecvSocketTransferStartCommand, new FlowMessageBody { SocketTransferStart = new TransferStartDataContract { ShareId = outgoing[0].ShareId, RemainCount = outgoing.Count } });
        }

        /// <summary>
        /// Tells the PC of a file to share; its bytes follow once the PC has opened its sockets.
        /// </summary>
        public Task SendFile(string path)
        {
            var content = new ShareContentsDataContract
            {
                ContentType = "FILE",
                ShareId = Guid.NewGuid().ToString(),
                FileInfoData = new FileDataContract { FileName = Path.GetFileName(path), FileSize = new FileInfo(path).Length, IvString = IvGenerator.GenerateIvString(16) }
            };
            lock (this)
            {
                outgoing.Add(content);
                outgoingPaths[content.ShareId] = path;
            }

            return Send(FlowCommandType.RecvShareStartCommand, new FlowMessageBody { ShareContentsList = new List<ShareContentsDataContract> { content } });
        }

        private Task Send(FlowCommandType type, FlowMessageBody body)
        {
            return channel.Send(JsonDataSerializer.Serialize(new FlowMessage { Cmd = type.ToString(), Body = body }));
        }
    }
}
