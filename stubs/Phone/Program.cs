// Stand-in for the phone (console program): it answers the PC's UDP discovery and its
// authentication connection on 127.0.0.1 (pairing and authentication), prints what it does (the
// PIN it computes, the session key it derives) and keeps the PCs it is paired with in Phone.json
// in the app data folder. Options: --max-pcs <n> (the PCs it pairs with, 2 unless given: a PC is
// refused with "maximum devices registered" while the phone is paired with that many others) and
// --wrong-skhmac (it answers each authentication with a wrong skHMAC). It also listens on the
// notification port (TCP 45922) for the PC's notification channel: it answers the PC's handshake
// (not with --no-handshake), prints each command it receives, and sends each line typed on its
// standard input, a JSON command such as
// {"CMD":"RecvAlarmCommand","BODY":{"alarmData":{"sName":"Wake up","sAlarmStatus":"Alert"}},"VERSION":14}
// encrypted with the session key of the last authentication. It answers the PC's hotspot and
// Wi-Fi Direct commands (Radios.cs) and takes the files the PC shares into PhoneFiles in the app
// data folder (FileTransfer.cs); a line "SendFile <path>" shares that file with the PC. It runs
// until its standard input ends.
using System;
using System.IO;
using Quavilor.Foundation.Diagnostics;
using Quavilor.ValnoRia.Settings;

namespace Phone
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
            LogManager.Instance.Start("Phone");

            var maxPcs = 2;
            var wrongSkHmac = false;
            var answerHandshake = true;
            for (var i = 0; i < args.Length; i++)
            {
                if (args[i] == "--max-pcs")
                {
                    maxPcs = int.Parse(args[++i]);
                }
                else if (args[i] == "--wrong-skhmac")
                {
                    wrongSkHmac = true;
                }
                else if (args[i] == "--no-handshake")
                {
                    answerHandshake = false;
                }
            }

            var folder = Environment.GetEnvironmentVariable("PROGRAM_DATA_DIR");
            if (string.IsNullOrEmpty(folder))
            {
                folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".program-data");
            }

            Directory.CreateDirectory(folder);
            using (var phone = new PhoneDevice("02:00:00:00:00:01", "Phone", ValnoRiaSettings.DefaultAuthenticationPortNumber, ValnoRiaSettings.DefaultNotificationPortNumber, Path.Combine(folder, "Phone.json"), maxPcs, wrongSkHmac))
            {
                phone.Start();
                using (var channel = new NotificationChannel(phone, answerHandshake))
                {
                    new Radios(phone, channel, folder);
                    var files = new FileTransfer(channel, phone, Path.Combine(folder, "PhoneFiles"));
                    Console.WriteLine("Phone " + phone.DeviceId + " : discovery on UDP 127.0.0.1:" + ValnoRiaSettings.NetWorkAdvertisingPortNumber + ", authentication on TCP 127.0.0.1:" + phone.AuthenticationPort + ", notifications on TCP 127.0.0.1:" + channel.Port);
                    string line;
                    while ((line = Console.ReadLine()) != null)
                    {
                        if (line.Trim().Length == 0)
                        {
                            continue;
                        }

                        try
                        {
                            (line.StartsWith("SendFile ") ? files.SendFile(line.Substring(9)) : channel.Send(line)).Wait();
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine("Error : " + ex.GetBaseException().Message);
                        }
                    }
                }
            }
        }
    }
}
