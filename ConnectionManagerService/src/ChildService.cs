/*
 * Exposes the connection service's operations to a client through IChildService, forwarding each
 * call to a manager singleton: FlowSessionManager, ShareManager, ClipboardManager,
 * WiFiDirectConnector, NotificationDataManager, MirroringManager, DragAndDropFileWatcher or
 * RadioController. Data crosses this boundary as plain values, with JSON strings deserialized by
 * JsonDataSerializer and ints cast to enums on the way in. Events travel the other way:
 * Initialize, run by StartService, subscribes handlers that serialize each event's arguments and
 * push them through a callback from ChildServiceCallback.CreateCallback. StartService must run
 * before any event can reach the client, and StopService removes those handlers before stopping
 * the session manager and the log.
 */
using Quavilor.Data.Json;
using Quavilor.Devices.Radios;
using Quavilor.Foundation.Diagnostics;
using Quavilor.ValnoRia.Notification;
using Quavilor.ValnoRia.Notification.Configuration;
using Quavilor.ValnoRia.Notification.Connection;
using Quavilor.ValnoRia.Notification.Data;
using Quavilor.ValnoRia.Notification.DataContracts;
using Quavilor.ValnoRia.Notification.Managers;
using Quavilor.ValnoRia.Notification.Managers.DragAndDrop;
using Quavilor.ValnoRia.Version;
using System;
using System.Collections.Generic;
using System.IO;
using System.ServiceProcess;
using System.Threading.Tasks;
using Windows.Foundation;

namespace ConnectionManagerService
{
    /// <summary>
    /// Most public members either forward a call with converted arguments or read a flag or count
    /// and log it before returning it. Results reach the caller as return values, or, for
    /// asynchronous work and events, later through the callback interface.
    /// </summary>
    public class ChildService : IChildService
    {
        /// <summary>
        /// Stays null until Instance is first read.
        /// </summary>
        private static ChildService instance;
        public static ChildService Instance
        {
            get
            {
                // The first read creates the object and later reads return it. Deinitialize can
                // only remove the handlers that Initialize added, because handler delegates bound
                // to a different instance would not compare equal.
                if (instance == null)
                {
                    instance = new ChildService();
                }

                return instance;
            }
        }

        /// <summary>
        /// Sends an update with an empty payload, and only while a notification session has
        /// started. Otherwise the client is not told anything.
        /// </summary>
        public void UpdateUI()
        {
            if (FlowSessionManager.Instance.IsNotificationSessionStarted())
            {
                ChildServiceCallback.CreateCallback().NotificationDataUpdated(string.Empty);
            }
        }

        /// <summary>
        /// Returns without initializing when FlowFolders.LocalFolder is null or empty, so no
        /// manager events are subscribed and the log channel is not started by this call. As an
        /// async void method, it hands control back to its caller at the await, before Initialize
        /// completes.
        /// </summary>
        public async void StartService()
        {
            if (string.IsNullOrEmpty(FlowFolders.LocalFolder))
            {
                return;
            }

            await Initialize();

            // Written after Initialize, which starts the log channel.
            LogManager.Instance.Write("(+)");
        }

        public async void StopService()
        {
            // Logged before Deinitialize, because Deinitialize ends by stopping the log.
            LogManager.Instance.Write("(+)");

            await Deinitialize();
        }

        public void RegisterCallback()
        {
        }

        public void UnRegisterCallback()
        {
        }

        public async void Reply(string replyJson)
        {
            // The reply arrives as JSON and is turned into a NotificationReplyMessage by FromJson
            // before the session manager sends it. The caller regains control at the await.
            await FlowSessionManager.Instance.Reply(NotificationReplyMessage.FromJson(replyJson));
        }

        public async void ResendReply(string group, string tag, long oldTicks, long newTicks)
        {
            LogManager.Instance.Write("(+)");

            // The group, tag and both tick values are passed on unchanged, and the caller does not
            // wait for the resend to finish.
            await FlowSessionManager.Instance.ResendReply(group, tag, oldTicks, newTicks);
        }

        public async void Remove(string key, string group, string tag)
        {
            LogManager.Instance.Write("(+)");

            await FlowSessionManager.Instance.Remove(key, group, tag);
        }

        /// <summary>
        /// notificationType arrives as an int and is cast to NotificationDataType for both the log
        /// line and the call. C# enum casts do no range check, so an undefined value is passed on
        /// as is. guids must not be null, because its Count is read for the log before anything is
        /// forwarded. The last argument is always false for removals requested here.
        /// </summary>
        public void DeleteNotificationData(List<Guid> guids, int notificationType, List<string> keys)
        {
            LogManager.Instance.Write($"count: {guids.Count}, notificationType : {((NotificationDataType)notificationType)}");

            FlowSessionManager.Instance.Remove(guids, (NotificationDataType)notificationType, keys, false);
        }

        public bool LaunchFile(string filePath)
        {
            // Returns the session manager's answer directly, with no logging.
            return FlowSessionManager.Instance.LaunchFile(filePath);
        }

        public bool IsNotificationSessionStarted()
        {
            LogManager.Instance.Write("(+)");

            return FlowSessionManager.Instance.IsNotificationSessionStarted();
        }

        public ulong GetMACAddressOfPC()
        {
            LogManager.Instance.Write("(+)");

            return FlowSessionManager.Instance.GetMACAddressOfPC();
        }

        public async void StartMobileHotspot(bool connect, bool forceConnect)
        {
            // Both flags are logged before the hotspot start is awaited, and the method returns to
            // its caller at that await.
            LogManager.Instance.Write("connect : " + connect.ToString() + ", forceConnect : " + forceConnect.ToString());

            await FlowSessionManager.Instance.StartMobileHotspot(connect, forceConnect);
        }

        public async void StopMobileHotspot()
        {
            LogManager.Instance.Write("(+)");

            await FlowSessionManager.Instance.StopMobileHotspot();
        }

        public async void StopNotificationSession()
        {
            LogManager.Instance.Write("(+)");

            await FlowSessionManager.Instance.StopNotificationSession();
        }

        public void MarkMessageThreadAsRead(string group, string tag, bool needEvent)
        {
            LogManager.Instance.Write("(+)");

            FlowSessionManager.Instance.MarkMessageThreadAsRead(group, tag, needEvent);
        }

        public async void CheckMac()
        {
            LogManager.Instance.Write("(+)");

            await FlowSessionManager.Instance.CheckMac();
        }

        public List<NotificationSessionInfo> GetNotificationSessionInfos()
        {
            LogManager.Instance.Write("(+)");

            // The session infos are updated, with false as the argument, before the static
            // AppServiceManager.NotificationSessionInfos list is read and returned.
            FlowSessionManager.Instance.UpdateNotificationSessionInfos(false);

            return AppServiceManager.NotificationSessionInfos;
        }

        public string AddFileContents(Guid packageId,
                                                    string createdTicks,
                                                    List<string> fileNames,
                                                    List<ulong> fileSizes,
                                                    List<Guid> fileGuids,
                                                    List<Guid> folderGuids,
                                                    List<string> fileTokens,
                                                    List<Guid> uniqueIds,
                                                    List<string> relativeFilePaths,
                                                    List<string> dropFolderPaths,
                                                    bool isMine)
        {
            LogManager.Instance.Write("(+)");

            // All eleven arguments go to AddFileContentsData in the order they arrive, and its
            // string result is returned unchanged. createdTicks stays a string at this level.
            return FlowSessionManager.Instance.AddFileContentsData(packageId, createdTicks, fileNames, fileSizes, fileGuids, folderGuids, fileTokens, uniqueIds, relativeFilePaths, dropFolderPaths, isMine);
        }

        public string GetConnectedDeviceName()
        {
            LogManager.Instance.Write("(+)");

            return FlowSessionManager.Instance.GetConnectedDeviceName();
        }

        public void CheckFilesExist()
        {
            LogManager.Instance.Write("(+)");

            FlowSessionManager.Instance.CheckFilesExist();
        }

        public bool CheckFileExist(string content)
        {
            LogManager.Instance.Write("(+)");

            return FlowSessionManager.Instance.CheckFileExist(content);
        }

        public void SaveOgData(Guid id, string title, string description, string url)
        {
            LogManager.Instance.Write("(+)");

            // The four values are forwarded to the session manager unchanged, with no check here.
            FlowSessionManager.Instance.SaveOgData(id, title, description, url);
        }

        public async void ConnectWiFiDirect()
        {
            LogManager.Instance.Write("(+)");

            await FlowSessionManager.Instance.ConnectWiFiDirect();
        }

        public async void DisconnectWiFiDirect(bool isForced, int reason)
        {
            LogManager.Instance.Write("(+)");

            // reason stays an int here, and isForced is passed through as given.
            await FlowSessionManager.Instance.DisconnectWiFiDirect(isForced, reason);
        }

        public void SendMirroringCommand(int cmd, int mainPortNum, string ivString)
        {
            // cmd arrives as an int and is cast to MirroringCommandType without a range check.
            // ivString is forwarded but left out of the log line, which records only the command
            // and the port.
            LogManager.Instance.Write("Command = " + cmd.ToString() + ", mainPortNum = " + mainPortNum.ToString());

            MirroringManager.Instance.SendMirroringCommand((MirroringCommandType)cmd, mainPortNum, ivString);
        }

        public void StartFileSharing(
            string title,
            string body,
            List<Guid> fileShareIds,
            List<Guid> folderShareIds,
            Guid packageId,
            List<string> filePaths,
            List<ulong> fileSizes,
            List<string> relativefilePaths,
            List<string> dropFolderPaths,
            bool isSending,
            Point dropPoint,
            List<Guid> uniqueIds,
            List<string> ivStrings,
            string tag)
        {
            LogManager.Instance.Write("(+)");

            // The argument order differs from this method's own parameter order: isSending moves
            // ahead of filePaths, and dropPoint comes after dropFolderPaths. Keep the positions in
            // step if either signature changes.
            ShareManager.Instance.ReadyToStartFileTransfer(
                title,
                body,
                fileShareIds,
                folderShareIds,
                packageId,
                isSending,
                filePaths,
                fileSizes,
                relativefilePaths,
                dropFolderPaths,
                dropPoint,
                uniqueIds,
                ivStrings,
                tag);
        }

        public void CancelFileTransfer(List<string> shareIds, bool forceShareStopCommand)
        {
            LogManager.Instance.Write("(+)");

            // The middle argument is always true for cancels requested from here, and
            // forceShareStopCommand is passed through as the third argument.
            ShareManager.Instance.CancelFileTransfer(shareIds, true, forceShareStopCommand);
        }

        /// <summary>
        /// Cancelling only marks the stored share content as SendingCanceled, passing false as the last
        /// argument. It doesn't go through ShareManager.
        /// </summary>
        public async void CancelShareContent(string shareId)
        {
            LogManager.Instance.Write("(+)");

            await NotificationDataManager.Instance.UpdateShareContent(shareId, FileShareStatus.SendingCanceled, false);
        }

        public async void SendShareContent(string type, string title, string body, Guid shareId, Guid uniqueId, string tag)
        {
            LogManager.Instance.Write("(+)");

            // type, title and body are passed as strings, and both ids as Guids. The caller
            // regains control at the await.
            await ShareManager.Instance.SendShareContent(type, title, body, shareId, uniqueId, tag);
        }

        public async void CleanUpFileTransferStatus(List<Guid> shareIds, List<int> statusList, bool isAllShareStop)
        {
            LogManager.Instance.Write("(+)");

            // statusList holds raw ints and is forwarded unconverted, together with the ids and
            // the isAllShareStop flag.
            await ShareManager.Instance.CleanUpFileTransferStatus(shareIds, statusList, isAllShareStop);
        }

        public bool IsWiFiDirectConnected()
        {
            var ret = false;

            // The initial false is always overwritten by the connector's answer. The value is
            // logged and then returned, a pattern shared by the other Is and Get queries below.
            ret = WiFiDirectConnector.Instance.IsConnected();

            LogManager.Instance.Write($"{ret}");

            return ret;
        }

        public bool IsWiFiDirectConnecting()
        {
            var ret = false;

            // Reads a property of the connector instead of calling a method, so the result is
            // whatever the connector holds at that moment.
            ret = WiFiDirectConnector.Instance.IsWiFiDirectConnecting;

            LogManager.Instance.Write($"{ret}");

            return ret;
        }

        public bool IsFileSharing()
        {
            var ret = false;

            // Reads the same IsFileSharing flag that SetFileSharing writes.
            ret = ShareManager.Instance.IsFileSharing;

            LogManager.Instance.Write($"{ret}");

            return ret;
        }

        public int GetSharingFilesCount()
        {
            var ret = 0;

            // Starts from 0, which is replaced by the manager's count before logging.
            ret = ShareManager.Instance.GetSharingFilesCount();

            LogManager.Instance.Write($"{ret}");

            return ret;
        }

        public void SetFileSharing(bool isFileSharing)
        {
            // Only a request to turn sharing off is checked; a request to turn it on always goes
            // through.
            if (!isFileSharing)
            {
                // ShareStatus is read from the ShareManager type itself, not from
                // ShareManager.Instance.
                var status = ShareManager.ShareStatus;

                // If the status is Started, Connecting or Sharing, turning the flag off is
                // refused: the method logs and returns, leaving IsFileSharing true. For example, a
                // status of Sharing with isFileSharing false changes nothing, while any other
                // status lets the flag drop to false.
                if (status == ShareStatus.Started
                    || status == ShareStatus.Connecting
                    || status == ShareStatus.Sharing)
                {
                    LogManager.Instance.Write("File Sharing in Progress");

                    return;
                }
            }

            // Reached when enabling sharing, or when disabling it with no transfer in one of the
            // three active states.
            ShareManager.Instance.IsFileSharing = isFileSharing;

            LogManager.Instance.Write($"Set to {isFileSharing}");

        }

        public bool IsFolderAccessible(string path)
        {
            var ret = false;

            // Logs and returns the session manager's accessibility result for path.
            ret = FlowSessionManager.Instance.IsFolderAccessible(path);

            LogManager.Instance.Write($"{ret}");

            return ret;
        }

        public bool IsFileExist(string path)
        {
            var ret = false;

            ret = FlowSessionManager.Instance.IsFileExist(path);

            LogManager.Instance.Write($"{ret}");

            return ret;
        }

        public bool IsFolderExist(string path)
        {
            var ret = false;

            ret = FlowSessionManager.Instance.IsFolderExist(path);

            LogManager.Instance.Write($"{ret}");

            return ret;
        }

        public long GetFileSize(string path)
        {
            var ret = 0L;

            // Starts from 0L, which is replaced by the session manager's size for path.
            ret = FlowSessionManager.Instance.GetFileSize(path);

            LogManager.Instance.Write($"{ret}");

            return ret;
        }

        public void RequestFileTransferFromPhoneToPCTest(string id, string fileType, int count)
        {
            LogManager.Instance.Write("(+)");

            // The id, fileType and count are forwarded unchanged.
            FlowSessionManager.Instance.RequestFileTransferFromPhoneToPCTest(id, fileType, count);
        }

        public int GetNetworkAdapterErrorCode(string name)
        {
            // The controller's result is cast to int, so the client receives the numeric code.
            return (int)RadioController.GetNetworkAdapterErrorCode(name);
        }

        public void StartClipboard(bool saveStatus)
        {
            // saveStatus is handed to WaitAndStartClipboard as given.
            ClipboardManager.Instance.WaitAndStartClipboard(saveStatus);
        }

        /// <summary>
        /// A stop from the app always records ClosedByUser as the status and ClipboardFinished as the
        /// Wi-Fi Direct disconnect reason. False is always passed as the first argument.
        /// </summary>
        public void StopClipboard()
        {
            ClipboardManager.Instance.WaitAndStopClipboard(false, ClipboardStatus.ClosedByUser, WiFiDirectDisconnectReason.ClipboardFinished);
        }

        public bool IsClipboardOn()
        {
            // Also reports true while the clipboard is still turning on, so a caller sees it as on
            // as soon as a start is under way.
            return ClipboardManager.Instance.IsClipboardOn || ClipboardManager.Instance.IsClipboardTurningOn;
        }

        public int GetClipboardStatus()
        {
            // The manager's status is cast to int for the client.
            return (int)ClipboardManager.Instance.ClipboardStatus;
        }

        public void SendClipboard()
        {
            ClipboardManager.Instance.WaitAndGetClipboard();
        }

        public void SetClipboard(string jsonClipboardData)
        {
            // The JSON is deserialized into ClipboardData before it reaches WaitAndSetClipboard,
            // the same method the ClipboardChangedEventRequested handler uses.
            ClipboardManager.Instance.WaitAndSetClipboard(JsonDataSerializer.Deserialize<ClipboardData>(jsonClipboardData));
        }

        public void RegisterFileWatcher(string fileName)
        {
            DragAndDropFileWatcher.Instance.RegisterFileWatcher(fileName);
        }

        public void DeregisterFileWatcher(bool isAll, string fileName)
        {
            // With isAll set, the watcher receives fileName too; the choice between one watcher
            // and all of them is made there.
            DragAndDropFileWatcher.Instance.DeregisterFileWatcher(isAll, fileName);
        }

        public void ReturnDragStart(string jsonDragStartEventArgs)
        {
            // The JSON is deserialized into DragStartEventArgs, the same type that the DragStart
            // handler serializes for the client.
            ShareManager.Instance.ReturnDragStart(JsonDataSerializer.Deserialize<DragStartEventArgs>(jsonDragStartEventArgs));
        }

        public void RemoveFile(string fullPath)
        {
            FlowSessionManager.Instance.RemoveFile(fullPath);
        }

        public void SetDropProcessInformation()
        {
            ShareManager.Instance.SetDropProcessInformation();
        }

        public void SetDoNotDisturbMode(bool isOn)
        {
            // Written straight to NotificationLocalSettings, without going through any manager.
            NotificationLocalSettings.DoNotDisturbMode = isOn;
        }

        public void SetIsRemovedNotification(string id, bool isRemoved)
        {
            // id must be Guid text. Guid.Parse throws FormatException for other text and
            // ArgumentNullException for null, and either one propagates to the caller.
            NotificationDataManager.Instance.SetIsRemovedNotification(Guid.Parse(id), isRemoved);
        }

        public void SetIsRemovedFile(string id, bool isRemoved)
        {
            // Parsed the same way as in SetIsRemovedNotification, so the same exceptions apply to
            // id.
            NotificationDataManager.Instance.SetIsRemovedFile(Guid.Parse(id), isRemoved);
        }

        public void SetNotificationAlarm(string flowKey, string packageName, bool isAlarmOff, bool sendCommand)
        {
            // All four values go to the session manager, and sendCommand is passed on as given.
            FlowSessionManager.Instance.SetNotificationAlarm(flowKey, packageName, isAlarmOff, sendCommand);
        }

        public bool IsTargetDeviceNotificationVersionEqualOrHigherThanThisVersion(int version)
        {
            // The comparison itself is done by VersionChecker, and its answer is returned
            // unchanged.
            return VersionChecker.Instance.IsTargetDeviceNotificationVersionEqualOrHigherThanThisVersion(version);
        }

        public bool IsWiFiAvailable()
        {
            return RadioController.IsWiFiAvailable();
        }

        public bool IsWiFiOn()
        {
            return RadioController.IsWiFiOn();
        }

        public bool TurnOnWiFi()
        {
            return RadioController.TurnOnWiFi();
        }

        public bool TurnOffWiFi()
        {
            return RadioController.TurnOffWiFi();
        }

        public bool EnsureNetworkAvailable()
        {
            return RadioController.EnsureNetworkAvailable();
        }

        public int GetReconnectStatus()
        {
            // The static reconnection status is cast to int for the client.
            return (int)AppServiceManager.ReconnectionStatus;
        }

        public void CheckPackageFilesExist(string id)
        {
            LogManager.Instance.Write("(+)");

            // id is forwarded unchanged after the entry is logged.
            FlowSessionManager.Instance.CheckPackageFilesExist(id);
        }

        public long GetFreeSpace(string dropFolderPath)
        {
            // Returns the share manager's value for dropFolderPath directly.
            return ShareManager.Instance.GetFreeSpace(dropFolderPath);
        }

        public void RequestWaitingFileShareStatus(string shareId)
        {
            LogManager.Instance.Write("(+)");

            // When NotificationDataManager has no completed waiting status for shareId, nothing is
            // sent. Otherwise the data found is passed on to the client.
            var notiData = NotificationDataManager.Instance.GetCompletedWaitingFileShareStatus(shareId);

            if (notiData == null)
            {
                return;
            }

            RunCurrentFileStatusReceived(notiData);
        }

        internal void RunCurrentFileStatusReceived(NotificationData notiData)
        {
            // Task.Run moves the serialization and the callback onto the thread pool, and the task
            // is not awaited, so the caller returns without waiting for the client to receive the
            // data.
            Task.Run(() => {
                ChildServiceCallback.CreateCallback().OnCurrentFileStatusReceived(JsonDataSerializer.Serialize(notiData));
            });
        }

        public void UpdateFileDataToDatabase(string jsonFileUpdateRequestModel)
        {
            // The JSON is deserialized into FileUpdateRequestModel before NotificationDataManager
            // applies it.
            NotificationDataManager.Instance.UpdateFileInformationRequestFromApp(JsonDataSerializer.Deserialize<FileUpdateRequestModel>(jsonFileUpdateRequestModel));
        }

        #region Initialize and Deinitialize
        internal async Task Initialize()
        {
            // The log channel is started first so that the steps that follow can write to it.
            // FlowSessionManager.Start is then awaited before any handler is attached.
            LogManager.Instance.Start("ValnoRiaConnectionManagerService_Channel");
            await FlowSessionManager.Instance.Start();

            // Every handler added here has a matching removal in Deinitialize. If a new
            // subscription is not also removed there, a stop followed by a start adds it a second
            // time, and the client receives that event twice.
            AppServiceManager.NotificationSessionInfosUpdated += Instance_NotificationSessionInfoUpdated;
            AppServiceManager.ReconnectStatusChanged += AppServiceManager_ReconnectStatusChanged;
            // These three, and OnServerOpened below, are static events on AppServiceManager,
            // unlike the instance events on the other managers.
            AppServiceManager.IncomingCallStatusChanged += AppServiceManager_IncomingCallStatusChanged;

            AppServiceManager.OnServerOpened += MirroringControlCommand_OnServerOpened;

            // The drag-and-drop watcher's changes reach the client as the changed full path only.
            DragAndDropFileWatcher.Instance.FileSystemChanged += FlowSessionManager_FileSystemChanged;

            FlowSessionManager.Instance.SessionClosed += FlowSessionManager_SessionClosed;
            FlowSessionManager.Instance.NotificationDataUpdated += FlowSessionManager_NotificationDataUpdated;
            FlowSessionManager.Instance.DeleteEnrollmentReceived += FlowSessionManager_DeleteEnrollmentReceived;

            WiFiDirectConnector.Instance.Connected += WiFiDirectConnector_Connected;
            WiFiDirectConnector.Instance.Disconnected += WiFiDirectConnector_Disconnected;
            WiFiDirectConnector.Instance.StatusChanged += WiFiDirectConnectionManager_StatusChanged;

            ShareManager.Instance.FileTransferProgressChanged += ShareManager_FileTransferProgressChanged;
            ShareManager.Instance.FileTransferFinished += ShareManager_FileTransferFinished;
            ShareManager.Instance.DragStart += ShareManager_DragStart;

            ClipboardManager.Instance.StatusChanged += ClipboardManager_StatusChanged;
            ClipboardManager.Instance.ClipboardChangedEventRequested += ClipboardManager_ClipboardChangedEventRequested;
        }

        internal async Task Deinitialize()
        {
            // Handlers are removed before FlowSessionManager.Stop is awaited, so no event is
            // forwarded to the client while the session manager is stopping.
            ClipboardManager.Instance.StatusChanged -= ClipboardManager_StatusChanged;
            ClipboardManager.Instance.ClipboardChangedEventRequested -= ClipboardManager_ClipboardChangedEventRequested;

            ShareManager.Instance.FileTransferProgressChanged -= ShareManager_FileTransferProgressChanged;
            ShareManager.Instance.FileTransferFinished -= ShareManager_FileTransferFinished;
            ShareManager.Instance.DragStart -= ShareManager_DragStart;

            WiFiDirectConnector.Instance.Connected -= WiFiDirectConnector_Connected;
            WiFiDirectConnector.Instance.Disconnected -= WiFiDirectConnector_Disconnected;
            WiFiDirectConnector.Instance.StatusChanged -= WiFiDirectConnectionManager_StatusChanged;

            FlowSessionManager.Instance.SessionClosed -= FlowSessionManager_SessionClosed;
            FlowSessionManager.Instance.NotificationDataUpdated -= FlowSessionManager_NotificationDataUpdated;
            FlowSessionManager.Instance.DeleteEnrollmentReceived -= FlowSessionManager_DeleteEnrollmentReceived;

            DragAndDropFileWatcher.Instance.FileSystemChanged -= FlowSessionManager_FileSystemChanged;

            AppServiceManager.NotificationSessionInfosUpdated -= Instance_NotificationSessionInfoUpdated;
            AppServiceManager.ReconnectStatusChanged -= AppServiceManager_ReconnectStatusChanged;
            AppServiceManager.IncomingCallStatusChanged -= AppServiceManager_IncomingCallStatusChanged;
            AppServiceManager.OnServerOpened -= MirroringControlCommand_OnServerOpened;

            await FlowSessionManager.Instance.Stop();

            // The log is stopped last, after the session manager's stop has completed.
            LogManager.Instance.Stop();
        }
        #endregion

        #region Event handler
        internal void Instance_NotificationSessionInfoUpdated(object sender, List<NotificationSessionInfo> notificationSessionInfos)
        {
            // Each handler in this region gets a fresh callback from
            // ChildServiceCallback.CreateCallback for every event, and most send their arguments
            // as JSON produced by JsonDataSerializer.
            ChildServiceCallback.CreateCallback().NotificationSessionInfosUpdated(JsonDataSerializer.Serialize(notificationSessionInfos));
        }

        internal void AppServiceManager_ReconnectStatusChanged(object sender, ReconnectStatusChangedEventArgs e)
        {
            ChildServiceCallback.CreateCallback().OnReconnectStatusChanged(JsonDataSerializer.Serialize(e));
        }

        internal void AppServiceManager_IncomingCallStatusChanged(object sender, string callStatus)
        {
            // callStatus is already a string and is passed on without serialization.
            ChildServiceCallback.CreateCallback().OnIncomingCallStatusChanged(callStatus);
        }

        internal void FlowSessionManager_NotificationDataUpdated(object sender, NotificationDataUpdatedEventArgs args)
        {
            ChildServiceCallback.CreateCallback().NotificationDataUpdated(JsonDataSerializer.Serialize(args));
        }

        internal void WiFiDirectConnector_Connected(object sender, WiFiDirectConnectedEventArgs e)
        {
            ChildServiceCallback.CreateCallback().OnWiFiDirectConnected(JsonDataSerializer.Serialize(e));
        }

        internal void WiFiDirectConnector_Disconnected(object sender, WiFiDirectDisconnectedEventArgs e)
        {
            ChildServiceCallback.CreateCallback().OnWiFiDirectDisconnected(JsonDataSerializer.Serialize(e));
        }

        internal void WiFiDirectConnectionManager_StatusChanged(object sender, WiFiDirectStatusChangedEventArgs e)
        {
            ChildServiceCallback.CreateCallback().OnWiFiDirectStatusChanged(JsonDataSerializer.Serialize(e));
        }

        internal void ShareManager_FileTransferProgressChanged(object sender, SocketProgressChangedEventArgs e)
        {
            ChildServiceCallback.CreateCallback().OnFileTransferProgressChanged(JsonDataSerializer.Serialize(e));
        }

        internal void ShareManager_FileTransferFinished(object sender, FileShareFailedReason reason)
        {
            // The finish reason is cast to int instead of being serialized.
            ChildServiceCallback.CreateCallback().OnFileTransferFinished((int)reason);
        }

        internal void FlowSessionManager_SessionClosed(object sender, EventArgs e)
        {
            // Only the fact that the session closed is sent, with no payload.
            ChildServiceCallback.CreateCallback().OnSessionClosed();
        }

        internal void ClipboardManager_StatusChanged(object sender, int status)
        {
            // The status is already an int and goes to the client unchanged.
            ChildServiceCallback.CreateCallback().OnClipboardStatusChanged(status);
        }

        internal void ClipboardManager_ClipboardChangedEventRequested(object sender, ClipboardData clipboardData)
        {
            // This event is not forwarded to the client. Its data is applied locally through
            // WaitAndSetClipboard, and data whose Type equals ClipboardType.NULL, cast to int, is
            // ignored.
            if (clipboardData.Type != (int)ClipboardType.NULL)
            {
                ClipboardManager.Instance.WaitAndSetClipboard(clipboardData);
            }
        }

        internal void FlowSessionManager_FileSystemChanged(object sender, FileSystemEventArgs e)
        {
            // Only e.FullPath is sent, so the kind of change and any old name are not passed on.
            ChildServiceCallback.CreateCallback().OnFileSystemChanged(e.FullPath);
        }

        internal void ShareManager_DragStart(object sender, DragStartEventArgs e)
        {
            ChildServiceCallback.CreateCallback().OnDragStart(JsonDataSerializer.Serialize(e));
        }

        internal void FlowSessionManager_DeleteEnrollmentReceived(object sender, EventArgs e)
        {
            // Sent with no payload.
            ChildServiceCallback.CreateCallback().OnDeleteEnrollmentReceived();
        }

        internal void MirroringControlCommand_OnServerOpened(object sender, MirroringInfoDataContract e)
        {
            LogManager.Instance.Write("Send server open callback");

            // The contract is passed as four separate values, CmdType, HostName, MainPortNum and
            // Version, rather than serialized, and the log line is written before the callback.
            ChildServiceCallback.CreateCallback().OnMainServerOpened(e.CmdType, e.HostName, e.MainPortNum, e.Version);
        }
        #endregion
    }
}
