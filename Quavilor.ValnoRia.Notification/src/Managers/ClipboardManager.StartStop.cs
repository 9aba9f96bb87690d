/*
 * Turns clipboard sync on and off and tracks its state. Start and stop requests, and clipboard
 * reads and writes, go through taskQueue one at a time. StartClipboard sets up Wi-Fi Direct or the
 * socket listener, and the socket Connected handler completes the start through OnStart, which
 * hooks the read path and the change requests. StopClipboard closes the socket, tells the other
 * side, winds down Wi-Fi Direct and clears all state. Status changes are saved for the companion
 * device and raised through StatusChanged from a thread-pool task, and clipboard access runs on
 * new STA threads.
 */
using Quavilor.ValnoRia.Notification.Connection;
using System;
using System.Linq;
using System.Threading.Tasks;
using Quavilor.Threading;
using Quavilor.Foundation.Diagnostics;
using Quavilor.ValnoRia.Notification.Data;
using Quavilor.ValnoRia.Notification.Sender;
using Quavilor.ValnoRia.Settings;
using Quavilor.ValnoRia.Settings.Authentication;

namespace Quavilor.ValnoRia.Notification.Managers
{
    public partial class ClipboardManager
    {
        /// <summary>
        /// Created on first read of Instance; the getter takes no lock.
        /// </summary>
        private static ClipboardManager instance = null;
        public static ClipboardManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new ClipboardManager();
                }
                return instance;
            }
        }

        public ClipboardStatus ClipboardStatus
        {
            get => clipboardStatus;
            set => clipboardStatus = value;
        }

        public bool IsClipboardTurningOn
        {
            get => isClipboardTurningOn;
            set => isClipboardTurningOn = value;
        }

        public bool IsClipboardOn
        {
            get => isClipboardOn;
            set => isClipboardOn = value;
        }

        public event EventHandler<int> StatusChanged;
      
        /// <summary>
        /// Serializes start, stop, get and set. It is separate from transmissionTaskQueue, which
        /// runs the clipboard item queue.
        /// </summary>
        private TaskQueue taskQueue = new TaskQueue(1);
        /// <summary>
        /// Set by the last StartClipboard call. When false, OnStatusChanged raises events without
        /// saving to the companion device settings.
        /// </summary>
        private bool isSaveStatus = true;


        public async Task WaitAndStartClipboard(bool saveStatus)
        {
            LogManager.Instance.Write("In");

            await taskQueue.Enqueue(() => { return StartClipboard(saveStatus); });

            LogManager.Instance.Write("Out");
        }

        public async Task WaitAndStopClipboard(bool needWiFiDirectDeinitialize, ClipboardStatus status = ClipboardStatus.Closed, WiFiDirectDisconnectReason reason = WiFiDirectDisconnectReason.None)
        {
            LogManager.Instance.Write("In");

            await taskQueue.Enqueue(() => { return StopClipboard(needWiFiDirectDeinitialize, status, reason); });

            LogManager.Instance.Write("Out");
        }

        /// <summary>
        /// Does nothing when a start is under way or sync is already on. With Wi-Fi Direct not yet
        /// connected, it initializes Wi-Fi Direct and sends the start command; the Wi-Fi Direct
        /// Connected handler opens the listener later. With the socket already connected, sync is
        /// marked on at once. Otherwise it reports Ready, sends the start command, waits 500 ms and
        /// opens the listener on the local host name. Outside the second path, OnStart runs only
        /// when the socket Connected event arrives.
        /// </summary>
        public async Task StartClipboard(bool saveStatus)
        {
            LogManager.Instance.Write("(+)");

            if (IsClipboardTurningOnOrTurnedOn())
                return;

            isSaveStatus = saveStatus;
            isClipboardTurningOn = true;

            OnStatusChanged(ClipboardStatus.Connecting, true);

            // Hooked before the connection checks, so Wi-Fi Direct events raised by the steps
            // below reach this class.
            if (ValnoRiaSettings.ValnoRiaConnectionType == ValnoRiaConnectionType.WiFiDirect)
                RegisterWiFiDirectEvent();

            if (!AnyTypeOfConnectivityIsConnected())
            {
                if (ValnoRiaSettings.ValnoRiaConnectionType == ValnoRiaConnectionType.WiFiDirect)
                    await WiFiDirectConnector.Instance.Initialize(false);

                await FlowSessionManager.Instance.SendFlowMessage(new SendClipdataSyncCommand(true));
            }
            else if (ClipboardSocketController.Instance.IsConnected())
            {
                OnClipboardConnected();
            }
            else
            {
                OnStatusChanged(ClipboardStatus.Ready, true);

                await FlowSessionManager.Instance.SendFlowMessage(new SendClipdataSyncCommand(true));

                await Task.Delay(500);

                await ReadyForSocketConnection(GetLocalHostName());
            }
        }

        private bool IsClipboardTurningOnOrTurnedOn()
        {
            if (!isClipboardTurningOn && !isClipboardOn)
                return false;

            return true;
        }

        /// <summary>
        /// Any other connection type counts as connected, so only Wi-Fi Direct can take the first
        /// branch of StartClipboard.
        /// </summary>
        private bool AnyTypeOfConnectivityIsConnected()
        {
            if (ValnoRiaSettings.ValnoRiaConnectionType != ValnoRiaConnectionType.WiFiDirect)
                return true;

            return WiFiDirectConnector.Instance.IsConnected();
        }

        /// <summary>
        /// Wi-Fi Direct listens on the link's own host name. Other types use the authenticated
        /// device's LocalAddress, or null when there is no authenticated device.
        /// </summary>
        private string GetLocalHostName()
        {
            if (ValnoRiaSettings.ValnoRiaConnectionType == ValnoRiaConnectionType.WiFiDirect)
                return WiFiDirectConnector.Instance.LocalHostName;

            return AuthenticationLocalSettings.AuthenticatedDevice?.LocalAddress;
        }
        
        /// <summary>
        /// Order matters. The socket closes first. The stop command and status go out only if sync
        /// was on or starting. DeinitializeWiFiDirect runs before Reset because it reads the on
        /// flags that Reset clears. The status is raised with isStatusChange false, so the
        /// thread-pool task leaves clipboardStatus alone and the last line sets it to None.
        /// </summary>
        public async Task StopClipboard(bool needWiFiDirectDeinitialize, ClipboardStatus status = ClipboardStatus.Closed, WiFiDirectDisconnectReason reason = WiFiDirectDisconnectReason.ClipboardFinished)
        {
            LogManager.Instance.Write("(+)");

            await FinishClipboardSocketController();

            if (IsClipboardTurningOnOrTurnedOn())
            {
                await FlowSessionManager.Instance.SendFlowMessage(new SendClipdataSyncCommand(false));
                OnStatusChanged(status, false);
            }

            await DeinitializeWiFiDirect(needWiFiDirectDeinitialize, reason);
            Reset();

            clipboardStatus = ClipboardStatus.None;
        }

        /// <summary>
        /// Completes a start from the socket Connected handler. It clears the duplicate memory so
        /// the first copy is always sent, marks sync on, hooks DataReturned and raises a Register
        /// request.
        /// </summary>
        private void OnStart()
        {
            LogManager.Instance.Write("(+)");

            previousClipboardString = "";

            isClipboardTurningOn = false;
            isClipboardOn = true;

            RegisterDataReturnedEvent();
            RegisterClipboardChangedEvent();

            OnStatusChanged(ClipboardStatus.Connected, true);
        }

        /// <summary>
        /// Used when StartClipboard finds the socket already connected. Unlike OnStart, it hooks no
        /// handlers.
        /// </summary>
        private void OnClipboardConnected()
        {
            isClipboardTurningOn = false;
            isClipboardOn = true;

            OnStatusChanged(ClipboardStatus.Connected, true);
        }

        /// <summary>
        /// Empties everything the queue and read path keep: the last string, the current item,
        /// queued items and the DataReturned hook. It then raises a Deregister request and clears
        /// both on flags.
        /// </summary>
        private void Reset()
        {
            previousClipboardString = "";

            ResetCurrentClipboard();
            ClearClipboardQueue();

            DeregisterDataReturnedEvent();
            DeregisterClipboardChangedEvent(ClipboardData.Create());

            isClipboardTurningOn = false;
            isClipboardOn = false;
        }

        private void OnStatusChanged(ClipboardStatus status, bool isStatusChange = true)
        {
            // The work runs on a thread-pool task, so clipboardStatus and listeners see the change
            // after this method returns, and tasks from successive calls run independently.
            Task.Run(
                () =>
                {
                    if (isSaveStatus)
                        SaveClipboardStatus(status);

                    if (isStatusChange)
                        clipboardStatus = status;

                    StatusChanged?.Invoke(this, (int)status);
                });
        }

        /// <summary>
        /// Only Connected saves sync as on, and only ClosedByUser or Failed save it as off. Other
        /// states, such as Closed from a plain stop, leave the saved setting unchanged.
        /// </summary>
        private void SaveClipboardStatus(ClipboardStatus status)
        {
            if (status == ClipboardStatus.Connected)
            {
                UpdateCompanionDeviceClipboardStatus(true);
            }
            else if (status == ClipboardStatus.ClosedByUser || status == ClipboardStatus.Failed)
            {
                UpdateCompanionDeviceClipboardStatus(false);
            }
        }

        /// <summary>
        /// Finds the companion entry whose DeviceId matches the authenticated device. The whole
        /// companion list is written back only when the flag actually changes.
        /// </summary>
        private void UpdateCompanionDeviceClipboardStatus(bool isClipboardOn)
        {
            var companions = AuthenticationLocalSettings.FindCompanionDevices();
            var deviceId = AuthenticationLocalSettings.AuthenticatedDevice?.DeviceId;

            var authenticatedCompanionDevice =
                companions.FirstOrDefault(x =>
                    x.DeviceId == deviceId);

            if (authenticatedCompanionDevice == null)
                return;

            if (authenticatedCompanionDevice.Settings.IsClipboardOn == isClipboardOn)
                return;

            authenticatedCompanionDevice.Settings.IsClipboardOn = isClipboardOn;
            AuthenticationLocalSettings.AppCompanionDevices = companions;

            LogManager.Instance.WriteUpdateCompanionDeviceClipboardStatus(authenticatedCompanionDevice.DeviceFriendlyName, isClipboardOn);
        }

        public event EventHandler<ClipboardData> ClipboardChangedEventRequested;

        /// <summary>
        /// The request is raised on a new background STA thread, so subscribers run in the
        /// apartment that clipboard APIs need, and the thread does not keep the process alive.
        /// </summary>
        private void RegisterClipboardChangedEvent()
        {
            LogManager.Instance.Write("(+)");

            var t = new global::System.Threading.Thread(() =>
            {
                ClipboardData clipboardData = ClipboardData.Create();
                clipboardData.SetEventRequestType(ClipboardEventRequestType.Register);

                OnClipboardChangedEventRequested(clipboardData);
            })
            { IsBackground = true };

            t.SetApartmentState(global::System.Threading.ApartmentState.STA);
            t.Start();
        }

        private void DeregisterClipboardChangedEvent(ClipboardData clipboardData)
        {
            LogManager.Instance.Write("(+)");

            // The request type is set on the caller's object before the thread starts, so
            // subscribers receive that same instance.
            clipboardData.SetEventRequestType(ClipboardEventRequestType.Deregister);

            var t = new global::System.Threading.Thread(() =>
            {
                OnClipboardChangedEventRequested(clipboardData);
            })
            { IsBackground = true };

            t.SetApartmentState(global::System.Threading.ApartmentState.STA);
            t.Start();
        }

        private void OnClipboardChangedEventRequested(ClipboardData clipboardData)
        {
            ClipboardChangedEventRequested?.Invoke(this, clipboardData);
         }

        /// <summary>
        /// Ignored unless sync is on; the request is not kept for later.
        /// </summary>
        public async Task WaitAndGetClipboard()
        {
            if (isClipboardOn)
            {
                await taskQueue.Enqueue(() => { return GetClipboard(); });
            }
        }

        public async Task WaitAndSetClipboard(ClipboardData clipboardData)
        {
            if (isClipboardOn)
            {
                await taskQueue.Enqueue(() => { return SetClipboard(clipboardData); });
            }
        }

        private async Task GetClipboard()
        {
            await StartSTATask(() => { return GetClipboardData();});
        }

        private async Task SetClipboard(ClipboardData clipboardData)
        {
            await StartSTATask(() => { return SetClipboardData(clipboardData); });
        }

        /// <summary>
        /// Runs func on a new STA thread and completes when the Task it returns completes.
        /// </summary>
        private Task StartSTATask(Func<Task> func)
        {
            // The Task returned by func becomes the result and Unwrap follows it. An exception
            // thrown synchronously by func faults the returned Task instead. The new thread has no
            // synchronization context, so only the part of func before its first incomplete await
            // is certain to run on this STA thread. GetClipboardData has no await, and
            // SetClipboardData writes the clipboard before its first await.
            var tcs = new TaskCompletionSource<Task>();
            var t = new global::System.Threading.Thread(() =>
            {
                try
                {
                    tcs.SetResult(func());
                }
                catch (Exception e)
                {
                    tcs.SetException(e);
                }
            });

            t.SetApartmentState(global::System.Threading.ApartmentState.STA);
            t.Start();

            return tcs.Task.Unwrap();
        }

        /// <summary>
        /// Example: for the element img src="a.png" alt=x with attribute "src=", the name is found
        /// at 4 and the scan starts at 8. The quote there sets the start to 9, and the double quote
        /// at 14 ends it, giving a.png. Lowercasing affects only the search, so SRC= is found while
        /// the value keeps its case.
        /// </summary>
        public string GetAttributeValue(string element, string attribute)
        {
            try
            {
                var lowerCasedElement = element.ToLower();
                int startIndex = -1, endIndex = -1;
                // Starts just after the attribute name, takes the first quote as the start and the
                // next quote of the same kind as the end.
                for (int i = lowerCasedElement.IndexOf(attribute) + attribute.Length; i < element.Length; i++)
                {

                    if (element[i] == '"' || element[i] == '\'')
                    {
                        if (startIndex == -1)
                            startIndex = i + 1;
                        else if (element[i] == element[startIndex - 1])
                        {
                            endIndex = i;
                            break;
                        }
                    }
                }

                // A value with no quotes, or with no matching closing quote, leaves an index at
                // -1. Substring then throws and the empty string is returned.
                return element.Substring(startIndex, endIndex - startIndex);
            }
            catch (Exception e)
            {
                LogManager.Instance.Write($"exception: {e.Message}");
            }

            return string.Empty;
        }
    }
}
