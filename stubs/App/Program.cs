// Stand-in for the UWP app: it takes the app-service connections of the desktop programs, sends
// their operations by name from the lines typed on standard input, prints each reply and every
// callback it receives. A line is "<app service name> <operation> [argument ...]", for example
// "CompanionDeviceService IsFirewallAllowed PackageName", or one of the app's own library calls
// (LibraryCalls.cs). The last argument takes the rest of the line (a reply's JSON has spaces); an
// argument of a type outside System (a list) is typed as its XML, for example
// <ArrayOfGuid><guid>...</guid></ArrayOfGuid>.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using CompanionDeviceService;
using CompanionDeviceTask.CompanionDeviceService;
using ConnectionManagerService;
using Quavilor.ApplicationModel.AppService;
using Quavilor.Foundation.Diagnostics;
using Windows.ApplicationModel.AppService;

namespace App
{
    internal static class Program
    {
        private static readonly Dictionary<string, Type> Contracts = new Dictionary<string, Type>
        {
            { "CompanionDeviceService", typeof(ICompanionDeviceService) },
            { "ConnectionManagerService", typeof(IChildService) },
        };

        private static readonly Dictionary<string, AppCommunication> Channels = new Dictionary<string, AppCommunication>();

        private static void Main()
        {
            LogManager.Instance.Start("App_Channel");
            new AppServiceListener().Start(details =>
            {
                var name = details.AppServiceConnection.AppServiceName;
                var channel = AppCommunication.CreateChannel(details.AppServiceConnection);
                channel.AddCallbackInstance(new Callbacks());
                channel.ChannelClosed += (sender, args) => Console.WriteLine("Closed : " + name);
                lock (Channels)
                {
                    Channels[name] = channel;
                }

                Console.WriteLine("Connected : " + name);
            });
            Console.WriteLine("Listening");

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                try
                {
                    Run(line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Error : " + ex.Message);
                }
            }
        }

        private static void Run(string[] words)
        {
            if (words.Length == 0 || LibraryCalls.Run(words))
            {
                return;
            }

            if (words.Length < 2)
            {
                return;
            }

            AppCommunication channel;
            lock (Channels)
            {
                if (!Channels.TryGetValue(words[0], out channel))
                {
                    Console.WriteLine("Not connected : " + words[0]);
                    return;
                }
            }

            var method = Contracts[words[0]].GetMethod(words[1]);
            var parameters = method.GetParameters();
            var arguments = parameters
                .Select((parameter, i) => i == parameters.Length - 1 ? string.Join(" ", words.Skip(i + 2)) : words[i + 2])
                .Select((word, i) => parameters[i].ParameterType.Namespace != "System" ? word : TypeDescriptor.GetConverter(parameters[i].ParameterType).ConvertFromInvariantString(word))
                .ToArray();
            var reply = channel.RunMethod<object>(null, method.Name, arguments);
            Console.WriteLine(method.Name + " : " + (reply ?? "(no value)"));
        }
    }

    /// <summary>
    /// The app's callbacks: each prints what it receives.
    /// </summary>
    public sealed class Callbacks : ICompanionDeviceServiceCallback
    {
        private static void Print(string name, params object[] arguments)
        {
            Console.WriteLine("Callback : " + name + (arguments.Length == 0 ? string.Empty : " " + string.Join(" ", arguments)));
        }

        public void OnSessionLocked() => Print(nameof(OnSessionLocked));

        public void NotificationSessionInfosUpdated(string jsonNotificationSessionInfos) => Print(nameof(NotificationSessionInfosUpdated), jsonNotificationSessionInfos);

        public void NotificationDataUpdated(string jsonSQLiteCompletedEventArgs) => Print(nameof(NotificationDataUpdated), jsonSQLiteCompletedEventArgs);

        public void OnWiFiDirectConnected(string jsonWiFiDirectConnectedEventArgs) => Print(nameof(OnWiFiDirectConnected), jsonWiFiDirectConnectedEventArgs);

        public void OnWiFiDirectDisconnected(string jsonWiFiDirectDisconnectedEventArgs) => Print(nameof(OnWiFiDirectDisconnected), jsonWiFiDirectDisconnectedEventArgs);

        public void OnWiFiDirectStatusChanged(string jsonWiFiDirectStatusChangedEventArgs) => Print(nameof(OnWiFiDirectStatusChanged), jsonWiFiDirectStatusChangedEventArgs);

        public void OnFileTransferProgressChanged(string jsonArgs) => Print(nameof(OnFileTransferProgressChanged), jsonArgs);

        public void OnFileTransferFinished(int reason) => Print(nameof(OnFileTransferFinished), reason);

        public void OnSessionClosed() => Print(nameof(OnSessionClosed));

        public void OnIncomingCallStatusChanged(string callStatus) => Print(nameof(OnIncomingCallStatusChanged), callStatus);

        public void OnClipboardStatusChanged(int status) => Print(nameof(OnClipboardStatusChanged), status);

        public void OnFileSystemChanged(string fullPath) => Print(nameof(OnFileSystemChanged), fullPath);

        public void OnDragStart(string jsonDragStartEventArgs) => Print(nameof(OnDragStart), jsonDragStartEventArgs);

        public void OnDeleteEnrollmentReceived() => Print(nameof(OnDeleteEnrollmentReceived));

        public void OnMainServerOpened(string cmdType, string hostName, int mainPortNum, int version) => Print(nameof(OnMainServerOpened), cmdType, hostName, mainPortNum, version);

        public void OnReconnectStatusChanged(string jsonReconnectStatusChangedEventArgs) => Print(nameof(OnReconnectStatusChanged), jsonReconnectStatusChangedEventArgs);

        public void OnCurrentFileStatusReceived(string jsonNotificationData) => Print(nameof(OnCurrentFileStatusReceived), jsonNotificationData);
    }
}
