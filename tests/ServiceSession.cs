/*
 * Sets up, for each test, a session between the app side, the service and a phone device on a
 * local channel. It gives tests blocking helpers to call the service by name and to wait for
 * callbacks, phone commands or conditions. Settings are written before the app connects, and
 * Dispose resets the shared ones afterwards. The waiting helpers consume every item they skip, so
 * a later call can't find an item an earlier one passed over.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using ConnectionManagerService;
using Phone;
using Quavilor.ApplicationModel.AppService;
using Quavilor.Foundation.Diagnostics;
using Quavilor.ValnoRia.Notification.Configuration;
using Quavilor.ValnoRia.Settings;
using Quavilor.ValnoRia.Settings.Authentication;
using Windows.ApplicationModel.AppService;
using Xunit;

namespace Tests
{
    /// <summary>
    /// ChildService on the app-service channel, as the program joins it, with the test playing the
    /// app and the phone stand-in's notification channel on a free port.
    /// </summary>
    public abstract class ServiceSession : IDisposable
    {
        /// <summary>
        /// Bytes 101 through 132. The phone and the authenticated device get the same key, so both
        /// ends of the session share it.
        /// </summary>
        protected static readonly byte[] SessionKey = Enumerable.Range(101, 32).Select(i => (byte)i).ToArray();

        protected readonly PhoneDevice phone;
        protected readonly NotificationChannel phoneChannel;
        /// <summary>
        /// Holds every JSON the phone channel receives, in arrival order, for NextPhoneCommand to
        /// search.
        /// </summary>
        private readonly BlockingCollection<string> phoneReceived = new BlockingCollection<string>();
        private readonly AppSide app;
        protected readonly BlockingCollection<string> callbacks;
        private readonly AppCommunication channel;

        protected ServiceSession()
        {
            // A new file name per instance keeps each test's phone data apart.
            phone = new PhoneDevice("02:00:00:00:00:01", "Phone", 0, 0, Path.Combine(TestData.Folder, "Phone-" + Guid.NewGuid().ToString("N") + ".json"), 2, false) { SessionKey = SessionKey };
            phoneChannel = new NotificationChannel(phone, true);
            phoneChannel.Received += json => phoneReceived.Add(json);
            ValnoRiaSettings.ValnoRiaConnectionType = ValnoRiaConnectionType.WiFi;
            // The service reaches the phone through this port, so the channel exists before the
            // setting is written and the app connects.
            ValnoRiaSettings.NotificationPortNumber = phoneChannel.Port;
            ValnoRiaSettings.PhoneDeviceName = "Phone";
            AuthenticationLocalSettings.TargetAuthenticationProtocolVersion = 13;
            AuthenticationLocalSettings.AuthenticatedDevice = new AuthenticatedDeviceInfo("A1", "127.0.0.1", "127.0.0.1", SessionKey, DeviceKind.Phone);

            app = new AppSide();
            callbacks = app.Callbacks;
            channel = AppCommunication.CreateChannel("ConnectionManagerService", "Program");
            channel.AddCallbackInstance(ChildService.Instance);
            // Blocks until the app service is connected, and fails the test if the app side never
            // sees the connection.
            channel.ConnectAppServiceAsync().Wait();
            Assert.True(app.WaitConnected());
        }

        public virtual void Dispose()
        {
            // The service is deinitialized first, logging is then started again on the test
            // channel, and only after that are the channels closed.
            ChildService.Instance.Deinitialize().Wait();
            LogManager.Instance.Start(TestData.Channel);
            channel.StopAppService();
            app.Dispose();
            phoneChannel.Dispose();
            AuthenticationLocalSettings.AuthenticatedDevice = null;
            NotificationLocalSettings.DoNotDisturbMode = false;
            // Bluetooth is also the value the connection type reads as when its setting is
            // removed, as SettingsTests checks.
            ValnoRiaSettings.ValnoRiaConnectionType = ValnoRiaConnectionType.Bluetooth;
        }

        /// <summary>
        /// The app's call by name, and the service's reply.
        /// </summary>
        protected object Call(string method, params object[] parameters)
        {
            // With no parameters, null is sent rather than an empty array. The call blocks on the
            // reply and takes the service's value from its return entry.
            var response = app.Connection.SendMessageAsync(new MessageContainer(method, parameters.Length == 0 ? null : parameters).ToValueSet()).AsTask().Result;
            Assert.Equal(AppServiceResponseStatus.Success, response.Status);
            return response.Message["return"];
        }

        protected string NextCallback(string name, string part = "")
        {
            string callback;
            // Each wait allows up to 20 seconds for the next item, so the timeout counts from the
            // last callback taken, not from the call.
            while (callbacks.TryTake(out callback, 20000))
            {
                // && binds before ||, so the part filter applies only to callbacks of the form
                // name plus a space. A callback exactly equal to name matches on its own. For
                // example, "OnWiFiDirectConnected {...}" matches
                // NextCallback("OnWiFiDirectConnected").
                if (callback.StartsWith(name + " ") && callback.Contains(part) || callback == name)
                {
                    return callback;
                }
            }

            throw new TimeoutException(name);
        }

        protected string NextPhoneCommand(string cmd, string part = "")
        {
            string json;
            while (phoneReceived.TryTake(out json, 20000))
            {
                // Every string contains the empty string, so by default only the CMD field is
                // matched.
                if (json.Contains("\"CMD\":\"" + cmd + "\"") && json.Contains(part))
                {
                    return json;
                }
            }

            throw new TimeoutException(cmd);
        }

        protected static void WaitUntil(Func<bool> condition)
        {
            // Polls at most 150 times, 100 ms apart, which is about 15 seconds. One last check
            // then fails the test if the condition still doesn't hold.
            for (var i = 0; i < 150 && !condition(); i++)
            {
                Thread.Sleep(100);
            }

            Assert.True(condition());
        }

        protected void StartSession()
        {
            Call("StartService");
            NextPhoneCommand("RecvHandshakeCommand");
            // The start counts as done once the handshake has reached the phone and the service
            // reports a target notification version of at least 14.
            WaitUntil(() => (bool)Call("IsTargetDeviceNotificationVersionEqualOrHigherThanThisVersion", 14));
        }
    }
}
