// Stand-in for the phone: its mobile hotspot and its Wi-Fi Direct radio, as the notification
// channel's commands drive them. Asked to enable its hotspot (RESULT "ENABLE" or "CheckPassword"),
// the phone answers with the hotspot's SSID, password and address; asked to disable it, it answers
// "DISABLE" once its hotspot is off, a second later. Asked to start Wi-Fi Direct as group owner
// (RecvWidiStartMemberCommand), it announces itself ("mac address|name") in WiFiDirectDevices.txt
// in the app data folder, where the PC's Wi-Fi Direct stand-in finds it, and answers with its
// address; asked to stop (RecvWidiStopMemberCommand), it takes its line out again. No radio is used.
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Quavilor.Data.Json;
using Quavilor.ValnoRia.Notification.Data;
using Quavilor.ValnoRia.Notification.DataContracts;

namespace Phone
{
    public sealed class Radios
    {
        public const string HotspotSsid = "Phone-Hotspot";
        public const string HotspotPassword = "hotspot-pass";

        private const string AnnouncementFileName = "WiFiDirectDevices.txt";

        private readonly PhoneDevice phone;
        private readonly NotificationChannel channel;
        private readonly string announcementFile;

        public Radios(PhoneDevice phone, NotificationChannel channel, string folder)
        {
            this.phone = phone;
            this.channel = channel;
            announcementFile = Path.Combine(folder, AnnouncementFileName);
            channel.Received += Answer;
        }

        private void Answer(string json)
        {
            var message = JsonDataSerializer.Deserialize<FlowMessage>(json);
            if (message.Cmd == nameof(FlowCommandType.RecvHotspotControlCommand))
            {
                if (message.Result == "DISABLE")
                {
                    Task.Delay(1000).ContinueWith(_ => Send(new FlowMessage { Cmd = message.Cmd, Result = "DISABLE", Body = new FlowMessageBody() }));
                }
                else
                {
                    Send(new FlowMessage { Cmd = message.Cmd, Body = new FlowMessageBody { Hotspot = new HotspotDataContract { Result = "true", HotSpotSSID = HotspotSsid, HotSpotPassword = HotspotPassword, HotSpotMacAddr = phone.MacAddress } } });
                }
            }
            else if (message.Cmd == nameof(FlowCommandType.RecvWidiStartMemberCommand))
            {
                File.WriteAllLines(announcementFile, OtherAnnouncements().Concat(new[] { phone.MacAddress + "|" + phone.DeviceName }));
                Console.WriteLine("Wi-Fi Direct : group owner " + phone.MacAddress);
                Send(new FlowMessage { Cmd = nameof(FlowCommandType.RecvWidiStartOwnerCommand), Result = phone.MacAddress.ToLowerInvariant(), Body = new FlowMessageBody() });
            }
            else if (message.Cmd == nameof(FlowCommandType.RecvWidiStopMemberCommand))
            {
                File.WriteAllLines(announcementFile, OtherAnnouncements());
                Console.WriteLine("Wi-Fi Direct : stopped");
            }
        }

        private string[] OtherAnnouncements()
        {
            return File.Exists(announcementFile) ? File.ReadAllLines(announcementFile).Where(line => !line.StartsWith(phone.MacAddress + "|")).ToArray() : new string[0];
        }

        private void Send(FlowMessage message)
        {
            channel.Send(JsonDataSerializer.Serialize(message)).Wait();
        }
    }
}
