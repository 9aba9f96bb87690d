/*
 * Keeps one NotificationSession object for the authenticated companion device in step with Windows
 * session changes, and gives other code a single entry point for sending flow commands, deleting
 * notification data, handling received files and driving Wi-Fi Direct and the hotspot. Start
 * clears the stored session infos, hooks lock, unlock and logoff, then queues a login check. Each
 * login check reads the stored device MAC and starts the session only when none is connected or
 * connecting for that MAC. The notiSession field is the shared state: StartNotificationSession
 * creates it, stopping sets it back to null, and most forwarding methods do nothing while it is
 * null. Events are raised on the thread pool, so callers never wait on subscribers.
 */
using Microsoft.Win32;
using Quavilor.Data.SQLite;
using Quavilor.Devices.Bluetooth;
using Quavilor.ValnoRia.Notification.Connection;
using Quavilor.ValnoRia.Notification.Data;
using Quavilor.ValnoRia.Notification.Messages;
using Quavilor.ValnoRia.Notification.Sender;
using Quavilor.ValnoRia.Settings.Authentication;
using Quavilor.Foundation.Diagnostics;
using Quavilor.Storage;
using Quavilor.Interop;
using Quavilor.Threading;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;

namespace Quavilor.ValnoRia.Notification.Managers
{
    public class FlowSessionManager
    {
        /// <summary>
        /// Created on the first read of Instance and kept for the life of the process, since
        /// nothing sets it back to null.
        /// </summary>
        private static FlowSessionManager instance;
        /// <summary>
        /// Null until the first StartNotificationSession, and null again after
        /// StopNotificationSession or after CheckMac stops a connected session.
        /// </summary>
        private NotificationSession notiSession;

        /// <summary>
        /// A queue of width one runs the login checks one at a time, so overlapping unlock and
        /// start calls cannot both pass the connected-or-connecting check and start two sessions.
        /// </summary>
        TaskQueue taskQueue = new TaskQueue(1);

        /// <summary>
        /// Creates the manager lazily on first access and returns that same object on every later
        /// read.
        /// </summary>
        public static FlowSessionManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new FlowSessionManager();
                }

                return instance;
            }
        }

        /// <summary>
        /// Raised only from OnSessionClosed, with this manager as sender and null arguments.
        /// </summary>
        public event EventHandler SessionClosed;
        /// <summary>
        /// Carries the ids, SQL command type, notification type and a data type string, for example
        /// Delete and "NotificationData" when Remove is called with needUpdate set.
        /// </summary>
        public event EventHandler<NotificationDataUpdatedEventArgs> NotificationDataUpdated;
        /// <summary>
        /// Raised only through OnDeleteEnrollmentReceived, on the thread pool, with null arguments.
        /// </summary>
        public event EventHandler DeleteEnrollmentReceived;

        public async Task Start()
        {
            LogManager.Instance.Write("(+)");

            // Session infos are cleared and the cleanup service runs before the system event
            // handlers are attached and the first login check is made.
            AppServiceManager.SetNotificationSessionInfos(null);
            AppServiceManager.RunCleanUpService();

            // Windows lock, unlock and logoff drive the session from here on. Stop detaches these
            // handlers.
            SystemEvents.SessionSwitch += SystemEvents_SessionSwitch;
            SystemEvents.SessionEnding += SystemEvents_SessionEnding;

            // The check is awaited, so Start completes only after any session start attempt from
            // this check has finished.
            await this.WaitAndCheckLogin();
        }

        /// <summary>
        /// Forces a fresh start against the stored device: a connected session is stopped and
        /// dropped even if it is for the same MAC, then a queued check may start a new one. Unlike
        /// StopNotificationSession, this path does not raise SessionClosed.
        /// </summary>
        public async Task CheckMac()
        {
            LogManager.Instance.Write("(+)");

            // stop notification session if it's already connected
            if (HasConnectedSession())
            {
                await notiSession.Stop();
                // With the field cleared, a later StartNotificationSession creates a new
                // NotificationSession object.
                notiSession = null;
            }

            await this.WaitAndCheckLogin();
        }

        /// <summary>
        /// Asks about a connected session to any device, while HasConnectedOrConnectingSession asks
        /// about one MAC and also counts sessions still connecting.
        /// </summary>
        private bool HasConnectedSession()
        {
            if (this.notiSession == null)
            {
                return false;
            }

            return this.notiSession.GetConnectedSession() != null;
        }

        /// <summary>
        /// The caller resumes only after its own check has run, which can mean waiting for checks
        /// queued earlier by unlock, Start or CheckMac.
        /// </summary>
        public async Task WaitAndCheckLogin()
        {
            LogManager.Instance.Write("(+)");

            await this.taskQueue.Enqueue(this.CheckLogin);
        }

        private async Task CheckLogin()
        {
            LogManager.Instance.Write("(+)");

            // An empty or whitespace MAC means no authenticated device, and the check ends without
            // starting anything.
            AuthenticatedCompanionDeviceInfoResult result = GetAuthenticatedCompanionDeviceInfo();
            if (String.IsNullOrWhiteSpace(result.Mac))
            {
                LogManager.Instance.Write("No authenticated device");
                return;
            }

            // stop notification session if it's already connected
            if (HasConnectedOrConnectingSession(result.Mac))
            {
                // The existing session for this MAC is left running, and no second start is made.
                LogManager.Instance.Write("'" + result.Mac + "' is already connected!!!");
                return;
            }

            // Reached only with a non-blank MAC that has neither a connected nor a connecting
            // session.
            await StartNotificationSession(result);
        }

        /// <summary>
        /// Never returns null, and Mac is never null: it holds the stored RemoteAddress, or an
        /// empty string when no device is stored or reading the setting throws.
        /// </summary>
        private AuthenticatedCompanionDeviceInfoResult GetAuthenticatedCompanionDeviceInfo()
        {
            AuthenticatedCompanionDeviceInfoResult result = new AuthenticatedCompanionDeviceInfoResult();

            string mac = "";
            try
            {
                // Reading the setting may throw. The exception is logged, and the empty MAC then
                // makes CheckLogin return early.
                AuthenticatedDeviceInfo info = AuthenticationLocalSettings.AuthenticatedDevice;
                if (info != null)
                {
                    mac = info.RemoteAddress;
                }
            }
            catch (Exception e)
            {
                LogManager.Instance.Write("Exception : " + e.Message);
            }

            result.Mac = mac;

            return result;
        }

        /// <summary>
        /// Both lookups are keyed by MAC, so a session for a different device does not stop one
        /// being started for this device.
        /// </summary>
        private bool HasConnectedOrConnectingSession(string mac)
        {
            if (this.notiSession == null)
            {
                return false;
            }

            return this.notiSession.GetConnectedSession(mac) != null || this.notiSession.GetConnectingSession(mac) != null;
        }

        /// <summary>
        /// An existing NotificationSession is reused and started again with the new result, and
        /// only a null field gets a new object. A direct call to this public method does not pass
        /// through the task queue or the connected check.
        /// </summary>
        public async Task StartNotificationSession(AuthenticatedCompanionDeviceInfoResult result)
        {
            if (this.notiSession == null)
            {
                this.notiSession = new NotificationSession();
            }

            await this.notiSession.Start(result);
        }

        /// <summary>
        /// The session is stopped before the handlers are detached, so lock or logoff events can
        /// still reach them until the stop completes.
        /// </summary>
        public async Task Stop()
        {
            LogManager.Instance.Write("(+)");

            await this.StopNotificationSession();

            SystemEvents.SessionSwitch -= SystemEvents_SessionSwitch;
            SystemEvents.SessionEnding -= SystemEvents_SessionEnding;
        }

        public async Task StopNotificationSession()
        {
            LogManager.Instance.Write("(+)");

            if (this.notiSession == null)
            {
                LogManager.Instance.Write("notiSession is null!");
                return;
            }

            // Listeners are told before the session stops. The event runs on the thread pool, so
            // it may arrive while Stop is still running.
            this.OnSessionClosed();

            await this.notiSession.Stop();
            // After this, forwarding methods such as Reply and SendFlowMessage do nothing until a
            // session is started again.
            this.notiSession = null;
        }

        public void OnSessionClosed()
        {
            // Handlers run on the thread pool, so the caller never waits for subscribers or sees
            // their exceptions.
            Task.Run(() =>
            {
                this.SessionClosed?.Invoke(this, null);
            });
        }

        /// <summary>
        /// This is async void, so exceptions must be caught here. Nothing else would observe them.
        /// </summary>
        private async void SystemEvents_SessionSwitch(object sender, SessionSwitchEventArgs e)
        {
            try
            {
                LogManager.Instance.Write("Reason : " + e.Reason.ToString());

                // Any other reason is only logged and leaves the session as it is.
                switch (e.Reason)
                {
                    // On lock the stored device is cleared first, so a later login check finds an
                    // empty MAC and starts nothing until a device is stored again.
                    case SessionSwitchReason.SessionLock:
                        //lock             
                        AuthenticationLocalSettings.AuthenticatedDevice = null;
                        await this.StopNotificationSession();
                        break;
                    // On unlock the current local time is saved in ticks under SessionUnlockTime,
                    // and then a login check is queued.
                    case SessionSwitchReason.SessionUnlock:
                        // unlock
                        LocalSettings.SetLocalSettings("SessionUnlockTime", DateTime.Now.Ticks);
                        await this.WaitAndCheckLogin();
                        break;
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.Write("Exception : " + ex.Message);
            }
        }

        /// <summary>
        /// At logoff or shutdown the session stops, but the handlers stay attached.
        /// </summary>
        private async void SystemEvents_SessionEnding(object sender, SessionEndingEventArgs e)
        {
            try
            {
                LogManager.Instance.Write("Reason : " + e.Reason.ToString());

                await this.StopNotificationSession();
            }
            catch (Exception ex)
            {
                LogManager.Instance.Write("Exception : " + ex.Message);
            }
        }

        /// <summary>
        /// Returns before any handler runs, in the same way as OnSessionClosed.
        /// </summary>
        public void OnNotificationDataUpdated(List<Guid> ids, SQLiteCommandType commandType, NotificationDataType notificationType, string dataType)
        {
            Task.Run(() =>
            {
                this.NotificationDataUpdated?.Invoke(this, new NotificationDataUpdatedEventArgs(ids, commandType, notificationType, dataType));
            });
        }

        public void OnDeleteEnrollmentReceived()
        {
            Task.Run(() =>
            {
                this.DeleteEnrollmentReceived?.Invoke(this, null);
            });
        }

        #region public methods
        /// <summary>
        /// needEvent goes to the session unchanged, and nothing happens when there is no session.
        /// </summary>
        public void UpdateNotificationSessionInfos(bool needEvent = true)
        {
            if (this.notiSession != null)
            {
                this.notiSession.UpdateNotificationSessionInfos(needEvent);
            }
        }

        /// <summary>
        /// Without a session the command is dropped with no error, so callers such as Remove and
        /// SetNotificationAlarm still finish their local work.
        /// </summary>
        public async Task SendFlowMessage(SendFlowCommand command)
        {
            if (this.notiSession != null)
            {
                await this.notiSession.SendFlowMessage(command);
            }
        }

        /// <summary>
        /// Local rows are deleted first, then a remove command is sent for each key of a
        /// Notifications removal, then the update event is raised if asked. For example, two ids
        /// and three keys give one DeleteMessages call and up to three commands.
        /// </summary>
        public async Task Remove(List<Guid> ids, NotificationDataType notificationType, List<string> keys, bool needUpdate = false)
        {
            // for temporay file cleanup
            if (notificationType == NotificationDataType.FlowHistory)
            {
                NotificationDataManager.Instance.RemoveNotificationInFileWaitingList(ids);
            }

            await NotificationDataManager.Instance.DeleteMessages(ids, false);

            // Send failures are only logged, so the local deletion and the update event still go
            // ahead.
            try
            {
                if (notificationType == NotificationDataType.Notifications && keys != null)
                {
                    // Each key sends one remove command. The call does nothing when there is no
                    // session.
                    foreach (var key in keys)
                    {
                        await this.SendFlowMessage(new SendRemoveNotificationCommand(key));
                    }
                }
            }
            catch (Exception)
            {
                LogManager.Instance.Write("failed to send RemoveNotificationCommand");
            }

            // Subscribers hear of the deletion only when needUpdate is true, and they get the same
            // ids that were deleted.
            if (needUpdate == true)
            {
                this.OnNotificationDataUpdated(ids, SQLiteCommandType.Delete, notificationType, "NotificationData");
            }
        }

        public async Task Remove(string key, string group, string tag)
        {
            LogManager.Instance.Write("(+)");

            // Shared contents are deleted only locally. Other groups notify the phone first, then
            // mark the thread as deleted.
            if (group == NotificationData.SharedContentsGroupName)
            {
                await NotificationDataManager.Instance.DeleteMessage(group, tag);
            }
            else
            {
                // This send sits outside any try block, so if it throws, the thread is not marked
                // as deleted and the exception reaches the caller.
                await this.SendFlowMessage(new SendRemoveNotificationCommand(key));
                await NotificationDataManager.Instance.MarkMessageThreadAsDeleted(group, tag);
            }
        }

        public async Task Reply(NotificationReplyMessage notificationReplyMessage)
        {
            if (this.notiSession != null)
            {
                await this.notiSession.Reply(notificationReplyMessage);
            }
        }

        public async Task ResendReply(string group, string tag, long oldTicks, long newTicks)
        {
            if (this.notiSession != null)
            {
                this.notiSession.ResendReply(group, tag, oldTicks, newTicks);
            }
        }

        /// <summary>
        /// The package id in the info decides whether the data is stored as a multi-file transfer.
        /// </summary>
        public string AddReceivedFileContentsData(FileTransferInfo fileInfo)
        {
            return NotificationDataManager.Instance.AddFileData(IsMultipleFileTransfer(fileInfo.PackageId), fileInfo);
        }

        /// <summary>
        /// Builds a FileTransferInfo from the arguments, with isMine stored as IsSending, and
        /// stores it the same way as received files. Lists that are left out stay null.
        /// </summary>
        public string AddFileContentsData(Guid packageId, string createdTicks, List<string> fileNames, List<ulong> fileSizes = null, List<Guid> fileGuids = null
                                        , List<Guid> folderGuids = null, List<string> fileTokens = null, List<Guid> uniqueIds = null, List<string> relativeFilePaths = null, List<string> dropFolderPaths = null, bool isMine = false)
        {
            FileTransferInfo fileInfo = new FileTransferInfo
            {
                PackageId = packageId,
                CreatedTicks = createdTicks,
                FileNames = fileNames,
                FileSizes = fileSizes,
                FileGuids = fileGuids,
                FolderGuids = folderGuids,
                FileTokens = fileTokens,
                UniqueIds = uniqueIds,
                RelativeFilePaths = relativeFilePaths,
                DropFolderPaths = dropFolderPaths,
                IsSending = isMine
            };
            return NotificationDataManager.Instance.AddFileData(IsMultipleFileTransfer(packageId), fileInfo);
        }

        /// <summary>
        /// Any non-empty package id is treated as a multi-file transfer.
        /// </summary>
        private bool IsMultipleFileTransfer(Guid packageId)
        {
            return packageId != Guid.Empty ? true : false;
        }

        public async Task CheckFilesExist()
        {
            await NotificationDataManager.Instance.CheckFilesExist();
        }

        public async Task CheckPackageFilesExist(string id)
        {
            await NotificationDataManager.Instance.CheckPackageFilesExist(id);
        }

        public bool CheckFileExist(string content)
        {
            // This blocks the calling thread until the asynchronous check finishes.
            return NotificationDataManager.Instance.CheckFileExist(content).GetAwaiter().GetResult();
        }

        public async Task SaveOgData(Guid id, string title, string description, string url)
        {
            await NotificationDataManager.Instance.SaveOgData(id, title, description, url);
        }

        /// <summary>
        /// Passes both flags on to the hotspot manager, with the third argument fixed to false.
        /// </summary>
        public async Task StartMobileHotspot(bool connect, bool forceConnect)
        {
            HotspotControlManager.Instance.Start(connect, forceConnect, false);
        }

        public async Task StopMobileHotspot()
        {
            // Both stop arguments are fixed to true here.
            HotspotControlManager.Instance.Stop(true, true);
        }

        public void MarkMessageThreadAsRead(string group, string tag, bool needEvent)
        {
            if (this.notiSession != null)
            {
                this.notiSession.MarkMessageThreadAsRead(group, tag, needEvent);
            }
        }

        /// <summary>
        /// True whenever the field is set, even while no device is connected. Use the connected or
        /// connecting checks to find out about a live link.
        /// </summary>
        public bool IsNotificationSessionStarted()
        {
            if (this.notiSession == null)
            {
                return false;
            }

            return true;
        }

        public string GetConnectedDeviceName()
        {
            // Reads a static value on NotificationConnection, so the result does not depend on
            // notiSession.
            return NotificationConnection.DeviceName;
        }

        public async Task ConnectWiFiDirect()
        {
            // A new initialize is skipped while a connection attempt is already in progress.
            if (WiFiDirectConnector.Instance.IsWiFiDirectConnecting == false)
            {
                await WiFiDirectConnector.Instance.Initialize(false);
            }
        }

        public async Task DisconnectWiFiDirect(bool isForced, int reason)
        {
            if (isForced == true)
            {
                // The int reason is cast straight to WiFiDirectDisconnectReason. A forced call
                // deinitializes whatever the sharing and clipboard state.
                await WiFiDirectConnector.Instance.Deinitialize((WiFiDirectDisconnectReason)reason);
            }
            else
            {
                // A disconnect that is not forced is skipped while file sharing or the clipboard
                // is active.
                if (ShareManager.Instance.IsFileSharing == false &&
                    ClipboardManager.Instance.IsClipboardOn == false)
                {
                    await WiFiDirectConnector.Instance.Deinitialize((WiFiDirectDisconnectReason)reason);
                }
            }
        }

        //Returns 48 bit Mac address of PC
        public ulong GetMACAddressOfPC()
        {
            // The value comes from the local Bluetooth adapter through BluetoothController.
            return BluetoothController.GetLocalBluetoothAddress();
        }

        public bool IsFolderAccessible(string path)
        {
            // Asks FileManager whether items can be created at the path, which is more than asking
            // whether it exists.
            return FileManager.CanCreate(path);
        }

        public bool IsFileExist(string path)
        {
            return FileManager.IsFileExist(path);
        }

        public bool IsFolderExist(string path)
        {
            return FileManager.IsFolderExist(path);
        }

        public long GetFileSize(string path)
        {
            return FileManager.GetFileSize(path);
        }

        public async Task SetNotificationAlarm(string flowKey, string packageName, bool isAlarmOff, bool sendCommand)
        {
            // The local alarm setting is always saved, and the phone gets the register command
            // only when sendCommand is true and a session exists.
            NotificationDataManager.Instance.SetNotificationAlarm(flowKey, packageName, isAlarmOff);
            if (sendCommand)
            {
                await SendFlowMessage(new SendRegisterNotificationAlarmCommand(flowKey, packageName, isAlarmOff));
            }
        }

        public async Task RequestFileTransferFromPhoneToPCTest(string id, string fileType, int count)
        {
            await SendFlowMessage(new SendTransferPhoneToPCTestCommand(fileType));
        }

        public void RemoveFile(string fullPath)
        {
            FileManager.RemoveFile(fullPath);
        }

        /// <summary>
        /// Returns false only when starting the process or bringing its window forward throws, and
        /// logs the exception message in that case.
        /// </summary>
        public bool LaunchFile(string filePath)
        {
            try
            {
                LogManager.Instance.Write("File Path : " + filePath);
                // Process.Start can return null when an existing process handles the file, so the
                // window is only brought forward when a process is returned.
                Process p = Process.Start(filePath);
                if (p != null)
                {
                    WindowManager.MoveToForeground(p.MainWindowHandle);
                }
            }
            catch (Exception e)
            {
                LogManager.Instance.Write(e.Message);
                return false;
            }
            return true;
        }
        #endregion
    }
}
