/*
 * Wraps a Windows app service connection as a two-way call channel. Outgoing calls are packed by
 * MessageContainer into a ValueSet, sent synchronously with a two-second limit, and unpacked into
 * a typed result. Incoming requests are matched to a public method on a registered instance,
 * invoked and answered. A channel is built through CreateChannel in one of two ways. Built around
 * a connection that already exists, it counts as connected at once; built from a service name and
 * package family name, it needs ConnectAppServiceAsync before any call can go out.
 * AppServiceStatus is the shared gate that SendMessage checks and StopAppService resets, and
 * failed calls surface through the CommunicationFailed event plus a default return value.
 */
using Quavilor.Foundation.Diagnostics;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Windows.ApplicationModel.AppService;
using Windows.Foundation;
using Windows.Foundation.Collections;

namespace Quavilor.ApplicationModel.AppService
{
    public class AppCommunication : IAppCommunication
    {
        /// <summary>
        /// Null until a connection is supplied or opened, and again after StopAppService;
        /// SendMessage checks for null before using it.
        /// </summary>
        private AppServiceConnection _appServiceConnection;

        public event EventHandler<AppServiceClosedEventArgs> ChannelClosed;

        public event EventHandler<EventArgs> CommunicationFailed;

        public string AppServiceName { get; private set; }

        public string PackageFamilyName { get; private set; }

        public TimeSpan PreviousConnectingTime { get; private set; }

        /// <summary>
        /// Holds the channel made by the latest CreateChannel call; each call replaces it without
        /// stopping the channel it held before.
        /// </summary>
        public static AppCommunication CurrentChannel { get; private set; }

        public static AppCommunication CreateChannel(AppServiceConnection appServiceConnection)
        {
            CurrentChannel = new AppCommunication(appServiceConnection);
            return CurrentChannel;
        }

        public static AppCommunication CreateChannel(string appServiceName, string packageFamilyName)
        {
            CurrentChannel = new AppCommunication(appServiceName, packageFamilyName);
            return CurrentChannel;
        }

        /// <summary>
        /// Objects whose public instance methods incoming requests may call. The channel itself is
        /// added first, so when several objects share a method name, its own method is the one
        /// found.
        /// </summary>
        private List<object> _instances = new List<object>();

        public AppServiceConnectionStatus AppServiceStatus { get; private set; } = AppServiceConnectionStatus.Unknown;

        private AppCommunication(AppServiceConnection appServiceConnection)
        {
            // A null connection is ignored, which leaves the status Unknown.
            InitalizeAppService(appServiceConnection);
            AddCallbackInstance(this);
        }

        private AppCommunication(string appServiceName, string packageFamilyName)
        {
            AppServiceName = appServiceName;
            PackageFamilyName = packageFamilyName;
            AddCallbackInstance(this);
        }

        private void InitalizeAppService(AppServiceConnection appServiceConnection)
        {
            if (appServiceConnection != null)
            {
                _appServiceConnection = appServiceConnection;
                _appServiceConnection.RequestReceived += _appServiceConnection_RequestReceived;
                _appServiceConnection.ServiceClosed += _appServiceConnection_ServiceClosed;
                AppServiceStatus = AppServiceConnectionStatus.Success;
            }
        }

        public async Task ConnectAppServiceAsync()
        {
            LogManager.Instance.Write("In");
            // Wall-clock ticks since year one, compared with the time of the last attempt that was
            // not skipped.
            TimeSpan currentTime = TimeSpan.FromTicks(DateTime.Now.Ticks);
            TimeSpan diffTime = currentTime - PreviousConnectingTime;

            // Throttles reconnects: an attempt less than a second after the previous one returns
            // at once. PreviousConnectingTime starts at zero, so a first call with no preset time
            // goes ahead.
            if (DiffTimeIsWithinOneSecond(diffTime))
            {
                LogManager.Instance.Write("Skip connection");
                return;
            }

            PreviousConnectingTime = TimeSpan.FromTicks(DateTime.Now.Ticks);

            // Any earlier connection is disposed first. The handlers are attached before OpenAsync
            // so they are in place as soon as the connection opens.
            StopAppService();
            _appServiceConnection = new AppServiceConnection();
            _appServiceConnection.AppServiceName = AppServiceName;
            _appServiceConnection.PackageFamilyName = PackageFamilyName;
            _appServiceConnection.RequestReceived += _appServiceConnection_RequestReceived;
            _appServiceConnection.ServiceClosed += _appServiceConnection_ServiceClosed;

            // Whatever OpenAsync reports, including failure codes, becomes the status that gates
            // SendMessage.
            AppServiceStatus = await _appServiceConnection.OpenAsync();
            LogManager.Instance.Write("App Service Status : " + AppServiceStatus.ToString());
        }

        internal bool DiffTimeIsWithinOneSecond(TimeSpan diffTime)
        {
            // True only for a strictly positive gap under one second. For example, 0.4 s gives
            // true, while 0, 1 s or a negative gap from a clock set back gives false and lets the
            // connection proceed.
            return diffTime < TimeSpan.FromSeconds(1) && diffTime > TimeSpan.Zero;
        }

        /// <summary>
        /// Registration order matters, since MessageContainer takes the first object that has a
        /// method with the requested name.
        /// </summary>
        public void AddCallbackInstance(object instance)
        {
            _instances.Add(instance);
        }

        /// <summary>
        /// methodName defaults to the calling member's name through CallerMemberName and is sent as
        /// the name of the remote method to run.
        /// </summary>
        public T RunMethod<T>(object defaultReturnValue = null, [CallerMemberName] string methodName = "", params object[] parameters)
        {           // 메소드 호출
            LogManager.Instance.Write("[" + methodName + "] Start");
            bool isSuccess = false;

            if (defaultReturnValue != null)
            {
                // The default is converted to T first; for example, an int 0 passed for a long
                // result becomes 0L, so the cast to T below succeeds.
                defaultReturnValue = Convert.ChangeType(defaultReturnValue, typeof(T));
            }

            T returnValue = defaultReturnValue == null ? default(T) : (T)defaultReturnValue;
            MessageContainer messageContainer = new MessageContainer(methodName, parameters);
            ValueSet requestMessage = messageContainer.ToValueSet();

            try
            {
                // A null response means there is no connection or the status is not Success, and
                // it leaves isSuccess false.
                AppServiceResponse response = SendMessage(requestMessage);

                if (response != null)
                {
                    ProcessAppServiceResponse(methodName, messageContainer, response, ref isSuccess, ref returnValue);
                }
            }
            catch (AggregateException)
            {
                // Blocking on Result wraps failures, including the two-second cancellation, in
                // AggregateException.
                LogManager.Instance.Write("[" + methodName + "] AggregateException");
            }
            catch (Exception ex)
            {
                LogManager.Instance.Write("[" + methodName + "] Exception : " + ex?.ToString());
            }

            if (!isSuccess)
            {
                // Raised for a missing connection, a non-success response status or any caught
                // exception; the caller still receives the default value.
                CommunicationFailed?.Invoke(this, new EventArgs());
            }

            LogManager.Instance.Write("[" + methodName + "] Completed");
            return returnValue;
        }

        /// <summary>
        /// isSuccess becomes true only on a Success status. returnValue then passes through
        /// ParseResponseMessage, which falls back to the current value when the reply has no return
        /// entry.
        /// </summary>
        internal void ProcessAppServiceResponse<T>(string methodName, MessageContainer messageContainer, AppServiceResponse response, ref bool isSuccess, ref T returnValue)
        {
            if (response.Status == AppServiceResponseStatus.Success)
            {
                isSuccess = true;
                returnValue = messageContainer.ParseResponseMessage(response.Message, returnValue);
            }
            else
            {
                LogManager.Instance.Write($"[{methodName}] AppServiceResponseStatus : {response.Status}");
            }
        }

        private AppServiceResponse SendMessage(ValueSet requestMessage)
        {
            if (_appServiceConnection == null)
            {
                LogManager.Instance.Write("App Service is not running.");
                return null;
            }

            if (AppServiceStatus != AppServiceConnectionStatus.Success)
            {
                return null;
            }

            // Blocks the calling thread for up to 2000 ms; if no reply arrives by then, the token
            // cancels the task and Result throws.
            using (CancellationTokenSource cancellationTokenSource = new CancellationTokenSource(2000))
            {
                return _appServiceConnection.SendMessageAsync(requestMessage).AsTask(cancellationTokenSource.Token).Result;
            }
        }

        public void StopAppService()
        {
            LogManager.Instance.Write("In");
            // Resetting the status before disposal makes SendMessage refuse calls from this point
            // on.
            AppServiceStatus = AppServiceConnectionStatus.Unknown;

            if (_appServiceConnection != null)
            {
                _appServiceConnection.Dispose();
                _appServiceConnection = null;
            }
        }

        public bool IsAppServiceConnected()
        {
            return true;
        }

        /// <summary>
        /// Resolves the requested method against the registered instances, runs it and replies with
        /// its result under the return key. Exceptions here are only logged.
        /// </summary>
        private async void _appServiceConnection_RequestReceived(AppServiceConnection sender, AppServiceRequestReceivedEventArgs args)
        {
            try
            {
                MessageContainer messageContainer = new MessageContainer(args.Request.Message, _instances);
                var response = messageContainer.InvokeMethodReturnValueSet();

                var statusCode = await args.Request.SendResponseAsync(response);
                LogManager.Instance.Write(messageContainer.MethodName + " Response Status : " + statusCode.ToString());
                messageContainer = null;
            }
            catch (Exception ex)
            {
                LogManager.Instance.Write("Exception : " + ex.Message);
            }
        }

        /// <summary>
        /// Passes the close status on unchanged through ChannelClosed.
        /// </summary>
        private void _appServiceConnection_ServiceClosed(AppServiceConnection sender, AppServiceClosedEventArgs args)
        {
            LogManager.Instance.Write("Service Closed. Status = " + args.Status.ToString());
            ChannelClosed?.Invoke(this, args);
        }

        /// <summary>
        /// Presets the throttle time before connecting. A time less than a second ago makes the
        /// attempt skip, and an older one lets it run.
        /// </summary>
        internal async Task SetPreviousTimeAndConnectAsync(TimeSpan time)
        {
            PreviousConnectingTime = time;
            await ConnectAppServiceAsync();
        }
    }
}
