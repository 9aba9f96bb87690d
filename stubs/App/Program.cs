// Stand-in for the UWP app: it takes the app-service connections of the desktop programs, sends
// their operations by name from the lines typed on standard input, prints each reply and every
// callback it receives. A line is "<app service name> <operation> [argument ...]", for example
// "CompanionDeviceService IsFirewallAllowed PackageName", or one of the app's own library calls
// (LibraryCalls.cs).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using CompanionDeviceService;
using CompanionDeviceTask.CompanionDeviceService;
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
            var arguments = method.GetParameters()
                .Select((parameter, i) => TypeDescriptor.GetConverter(parameter.ParameterType).ConvertFromInvariantString(words[i + 2]))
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
        public void OnSessionLocked()
        {
            Console.WriteLine("Callback : OnSessionLocked");
        }
    }
}
