using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using ConnectionManagerService;
using Phone;
using Quavilor.ApplicationModel.AppService;
using Quavilor.Foundation.Diagnostics;
using Quavilor.ValnoRia.Settings;
using Quavilor.ValnoRia.Settings.Authentication;
using Quavilor.ValnoRia.Notification.Configuration;
using Quavilor.ValnoRia.Notification.Connection;
using Quavilor.ValnoRia.Notification.Data;
using Quavilor.ValnoRia.Notification.Managers;
using Windows.ApplicationModel.AppService;
using Windows.Foundation.Collections;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The radio operations of ConnectionManagerService through ChildService on the app-service
    /// channel, as the program joins it, with the phone stand-in's notification channel and radios
    /// on a free port: Wi-Fi radio and adapter, mobile hotspot, Wi-Fi Direct.
    /// </summary>
    public class RadioTests : IDisposable
    {
        private static readonly byte[] SessionKey = Enumerable.Range(101, 32).Select(i => (byte)i).ToArray();

        private readonly PhoneDevice phone;
        private readonly NotificationChannel phoneChannel;
        private readonly BlockingCollection<string> phoneReceived = new BlockingCollection<string>();
        private readonly AppServiceListener listener;
        private readonly ManualResetEventSlim connected = new ManualResetEventSlim();
        private readonly BlockingCollection<string> callbacks = new BlockingCollection<string>();
        private readonly AppCommunication channel;
        private AppServiceConnection app;

        public RadioTests()
        {
            phone = new PhoneDevice("02:00:00:00:00:01", "Phone", 0, 0, Path.Combine(TestData.Folder, "Phone-" + Guid.NewGuid().ToString("N") + ".json"), 2, false) { SessionKey = SessionKey };
            phoneChannel = new NotificationChannel(phone, true);
            phoneChannel.Received += json => phoneReceived.Add(json);
            new Radios(phone, phoneChannel, TestData.Folder);
            ValnoRiaSettings.ValnoRiaConnectionType = ValnoRiaConnectionType.WiFi;
            ValnoRiaSettings.NotificationPortNumber = phoneChannel.Port;
            ValnoRiaSettings.PhoneDeviceName = "Phone";
            AuthenticationLocalSettings.TargetAuthenticationProtocolVersion = 13;
            AuthenticationLocalSettings.AuthenticatedDevice = new AuthenticatedDeviceInfo("A1", "127.0.0.1", "127.0.0.1", SessionKey, DeviceKind.Phone);

            var port = new TcpListener(IPAddress.Loopback, 0);
            port.Start();
            Environment.SetEnvironmentVariable("PROGRAM_APPSERVICE_PORT", ((IPEndPoint)port.LocalEndpoint).Port.ToString());
            port.Stop();
            listener = new AppServiceListener();
            listener.Start(details =>
            {
                app = details.AppServiceConnection;
                app.RequestReceived += async (sender, args) =>
                {
                    var message = args.Request.Message;
                    callbacks.Add((string)message["MethodName"] + (message.ContainsKey("Parameter0") ? " " + message["Parameter0"] : string.Empty));
                    await args.Request.SendResponseAsync(new ValueSet());
                };
                connected.Set();
            });
            channel = AppCommunication.CreateChannel("ConnectionManagerService", "Program");
            channel.AddCallbackInstance(ChildService.Instance);
            channel.ConnectAppServiceAsync().Wait();
            Assert.True(connected.Wait(10000));
        }

        public void Dispose()
        {
            ChildService.Instance.Deinitialize().Wait();
            LogManager.Instance.Start(TestData.Channel);
            channel.StopAppService();
            listener.Stop();
            phoneChannel.Dispose();
            AuthenticationLocalSettings.AuthenticatedDevice = null;
            NotificationLocalSettings.DoNotDisturbMode = false;
            ValnoRiaSettings.ValnoRiaConnectionType = ValnoRiaConnectionType.Bluetooth;
        }

        /// <summary>
        /// The app's call by name, and the service's reply.
        /// </summary>
        private object Call(string method, params object[] parameters)
        {
            var response = app.SendMessageAsync(new MessageContainer(method, parameters.Length == 0 ? null : parameters).ToValueSet()).AsTask().Result;
            Assert.Equal(AppServiceResponseStatus.Success, response.Status);
            return response.Message["return"];
        }

        private string NextCallback(string name, string part = "")
        {
            string callback;
            while (callbacks.TryTake(out callback, 10000))
            {
                if (callback.StartsWith(name + " ") && callback.Contains(part) || callback == name)
                {
                    return callback;
                }
            }

            throw new TimeoutException(name);
        }

        private string NextPhoneCommand(string cmd)
        {
            string json;
            while (phoneReceived.TryTake(out json, 10000))
            {
                if (json.Contains("\"CMD\":\"" + cmd + "\""))
                {
                    return json;
                }
            }

            throw new TimeoutException(cmd);
        }

        private static void WaitUntil(Func<bool> condition)
        {
            for (var i = 0; i < 100 && !condition(); i++)
            {
                Thread.Sleep(100);
            }

            Assert.True(condition());
        }

        private void StartSession()
        {
            Call("StartService");
            NextPhoneCommand("RecvHandshakeCommand");
            WaitUntil(() => (bool)Call("IsTargetDeviceNotificationVersionEqualOrHigherThanThisVersion", 14));
        }

        [Fact]
        public void WiFiRadioAndAdapterAnswerOnTheStandIns()
        {
            Assert.Equal(true, Call("IsWiFiAvailable"));
            Assert.Equal(true, Call("TurnOffWiFi"));
            Assert.Equal(false, Call("IsWiFiOn"));
            Assert.Equal(true, Call("EnsureNetworkAvailable"));
            Assert.Equal(true, Call("IsWiFiOn"));
            Assert.Equal(true, Call("TurnOnWiFi"));
            Assert.Equal(-1, Call("GetNetworkAdapterErrorCode", "Wi-Fi"));
        }
        [Fact]
        public void WiFiDirectConnectsToThePhoneAsGroupOwnerAndDisconnects()
        {
            StartSession();
            Call("ConnectWiFiDirect");
            NextPhoneCommand("RecvWidiStartMemberCommand");
            Assert.Equal(true, Call("IsWiFiDirectConnecting"));
            Assert.Contains("\"LocalHostName\":\"127.0.0.1\"", NextCallback("OnWiFiDirectConnected"));
            Assert.Equal(true, Call("IsWiFiDirectConnected"));
            Assert.Equal(false, Call("IsWiFiDirectConnecting"));

            phoneChannel.Send("{\"CMD\":\"RecvWidiStatusChangedCommand\",\"VERSION\":14,\"BODY\":{\"widiStatusInfoData\":{\"status\":\"WIDI_CONNECTED\"}}}").Wait();
            NextCallback("OnWiFiDirectStatusChanged");

            Call("DisconnectWiFiDirect", true, (int)WiFiDirectDisconnectReason.None);
            NextPhoneCommand("RecvWidiStopMemberCommand");
            NextCallback("OnWiFiDirectDisconnected");
            Assert.Equal(false, Call("IsWiFiDirectConnected"));
        }

        [Fact]
        public void WiFiDirectToAPhoneThatNeverAnswersTimesOut()
        {
            using (var silent = new NotificationChannel(phone, true))
            {
                ValnoRiaSettings.NotificationPortNumber = silent.Port;
                Call("StartService");
                WaitUntil(() => (bool)Call("IsTargetDeviceNotificationVersionEqualOrHigherThanThisVersion", 14));
                Call("ConnectWiFiDirect");
                WaitUntil(() => (bool)Call("IsWiFiDirectConnecting"));

                string callback = null;
                var until = DateTime.Now.AddSeconds(25);
                while (DateTime.Now < until && !(callbacks.TryTake(out callback, 1000) && callback.StartsWith("OnWiFiDirectDisconnected")))
                {
                }

                Assert.Contains("\"Reason\":" + (int)WiFiDirectDisconnectReason.InitializationFailed, callback);
                Assert.Equal(false, Call("IsWiFiDirectConnecting"));
            }
        }
    }
}
