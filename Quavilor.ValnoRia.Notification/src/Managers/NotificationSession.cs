/*
 * Manages a notification session with a paired companion device, from start to stop. Start clears
 * the stored notification data, watches the local folder for a trigger file, resets the hotspot
 * state, creates the message cipher and then connects to the device by its MAC. Each connection's
 * events come back into this class. Incoming packets go to a receiver. A successful connect sends
 * a handshake. A disconnect tears down Wi-Fi Direct and the clipboard. A failed reconnect or a
 * decryption failure forgets the authenticated device and calls Stop. Outgoing commands go through
 * SendFlowMessage, which finds a connected session by MAC. Commands from the app arrive as an
 * encrypted JSON file next to the trigger file; they are decrypted and dispatched by command type.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Permissions;
using System.Text;
using System.Threading.Tasks;
using Quavilor.Data.Json;
using Quavilor.Devices.Bluetooth;
using Quavilor.Devices.Radios;
using Quavilor.Foundation.Diagnostics;
using Quavilor.Foundation.UI;
using Quavilor.Security.Cryptography;
using Quavilor.Security.ExchangeActiveSyncProvisioning;
using Quavilor.ValnoRia.Notification.Configuration;
using Quavilor.ValnoRia.Notification.Connection;
using Quavilor.ValnoRia.Notification.Data;
using Quavilor.ValnoRia.Notification.DataContracts;
using Quavilor.ValnoRia.Notification.Receiver;
using Quavilor.ValnoRia.Notification.Sender;
using Quavilor.ValnoRia.Settings;
using Quavilor.ValnoRia.Settings.Authentication;
using Windows.Storage;
using Windows.Storage.Streams;

using Quavilor.ValnoRia.Version;

namespace Quavilor.ValnoRia.Notification.Managers
{
    internal class NotificationSession
    {


        /// <summary>
        /// Compared with FlowMessage.Result in HandleHotspotCommandFromApp; the warning value is
        /// passed to ShowToast when the hotspot is not available.
        /// </summary>
        const string FlowMessageResult_Disable = "DISABLE";
        const string FlowMessageResult_CheckPassword = "CheckPassword";
        const string FlowMessageResult_WarningNeedCheck = "WarningNeedCheck";
        /// <summary>
        /// Matched against the HResult of an exception thrown while parsing a packet; only this
        /// code makes ProcessParsePacketError end the session.
        /// </summary>
        const uint LastBlockIncompleteInDecryptionErrorCode = 0x80073C00;

        /// <summary>
        /// One model per remote MAC. It is null before the first Connect and again after Stop, and
        /// the lookup helpers treat null and empty the same way.
        /// </summary>
        private List<NotificationSessionModel> sessionModels;

        /// <summary>
        /// Created by RegisterFileWatcher and disposed by Stop; it is also left null when watcher
        /// setup throws.
        /// </summary>
        private FileSystemWatcher fileWatcher;

        /// <summary>
        /// Connect is awaited last, so the watcher, the hotspot state and the cipher are all set up
        /// before the connection is started.
        /// </summary>
        public async Task Start(AuthenticatedCompanionDeviceInfoResult result)
        {
            LogManager.Instance.WriteAddress(result.Mac);

            NotificationDataManager.Instance.ClearNotificationData();
            RegisterFileWatcher(FlowFolders.LocalFolder);
            HotspotControlManager.Instance.Reset();
            FlowMessageCipher.Create();

            await Connect(result);
        }

        public async Task Stop()
        {
            // Handlers are detached before each Connection.Stop, so events the connection raises
            // while it stops no longer reach this session.
            LogManager.Instance.Write("(+)");

            // Stop Hotspot
            HotspotControlManager.Instance.OnSessionClosed();

            if (this.sessionModels != null)
            {
                foreach (var session in this.sessionModels)
                {
                    session.Connection.PacketReady -= this.ReceiveFlowMessage;

                    session.Connection.Connected -= this.Session_Connected;
                    session.Connection.Disconnected -= this.Session_Disconnected;
                    session.Connection.ReconnectStatusChanged -= this.Session_ReconnectStatusChanged;

                    session.Connection.Stop();
                    session.Connection = null;
                }

                // With the list set to null, IsExistSession returns false, so every lookup returns
                // null and SendFlowMessage does nothing until Connect runs again.
                this.sessionModels.Clear();
                this.sessionModels = null;
            }

            if (this.fileWatcher != null)
            {
                this.fileWatcher.Changed -= this.OnChanged;
                this.fileWatcher.EnableRaisingEvents = false;
                this.fileWatcher.Dispose();
                this.fileWatcher = null;
            }

            AppServiceManager.SetNotificationSessionInfos(null);

            AppServiceManager.RunCleanUpService();

            // File transfer and clipboard are awaited to a stop before the notification data is
            // cleared.
            await ShareManager.Instance.WaitAndStopFileTransfer(true, true, Quavilor.ValnoRia.Notification.Connection.WiFiDirectDisconnectReason.NotificationSessionStopped);

            await ClipboardManager.Instance.WaitAndStopClipboard(true, ClipboardStatus.Closed, Quavilor.ValnoRia.Notification.Connection.WiFiDirectDisconnectReason.NotificationSessionStopped);
            NotificationDataManager.Instance.ClearNotificationData();
        }

        /// <summary>
        /// With needEvent false, the list is assigned straight to the property instead of going
        /// through SetNotificationSessionInfos.
        /// </summary>
        internal void UpdateNotificationSessionInfos(bool needEvent = true)
        {
            if (needEvent)
            {
                AppServiceManager.SetNotificationSessionInfos(GetNotificationSessionInfos());
            }
            else
            {
                AppServiceManager.NotificationSessionInfos = GetNotificationSessionInfos();
            }
        }

        /// <summary>
        /// With no connected first session, the disconnect info service runs and nothing is sent or
        /// stored.
        /// </summary>
        internal async Task Reply(NotificationReplyMessage notificationReplyMessage)
        {
            if (GetConnectedSession() == null)
            {
                AppServiceManager.RunDisconnectInfoService();
                return;
            }

            // The same tick value stamps both the sent command and the stored local copy, so
            // ResendReply can later find that copy by group, tag and ticks.
            var now = DateTime.Now.Ticks;

            await this.SendFlowMessage(new SendNotificationCommand(notificationReplyMessage, now));

            // The local copy is marked as the user's own, already read, chat message, and it has
            // reply disabled unless an original notification supplies that flag.
            var noti = new NotificationData();

            noti.Group = notificationReplyMessage.Group;
            noti.Tag = notificationReplyMessage.Tag;
            noti.Content = notificationReplyMessage.Content;
            noti.IsMine = true;
            noti.IsRead = true;
            noti.IsChat = true;
            noti.IsReplyEnable = false;
            noti.Ticks = now;
            noti.PhoneNumber = notificationReplyMessage.PhoneNumber;
            noti.MsgId = notificationReplyMessage.MsgId;

            // Display fields come from the last notification in the same group and tag. A
            // non-empty profile image path is preferred over the plain icon path.
            var originNoti = await NotificationDataManager.Instance.GetLastNotification(noti.Group, noti.Tag);

            if (originNoti != null)
            {
                noti.Title = originNoti.Title;
                noti.AppDisplayName = originNoti.AppDisplayName;

                if (String.IsNullOrEmpty(originNoti.ProfileImageWithIconPath) == false)
                {
                    noti.IconPath = originNoti.ProfileImageWithIconPath;
                }
                else
                {
                    noti.IconPath = originNoti.IconPath;
                }

                noti.PackageName = originNoti.PackageName;
                noti.Key = originNoti.Key;
                noti.FlowKey = originNoti.FlowKey;
                noti.IsAlarmOff = originNoti.IsAlarmOff;
                noti.IsReplyEnable = originNoti.IsReplyEnable;
                noti.NotificationAlarmSupport = originNoti.NotificationAlarmSupport;
            }
            NotificationDataManager.Instance.AddData(noti, true);
        }

        /// <summary>
        /// Nothing is sent when no stored message matches the old ticks. Otherwise the thread is
        /// marked first and the message is then resent under newTicks.
        /// </summary>
        internal async Task ResendReply(String group, String tag, Int64 oldTicks, Int64 newTicks)
        {
            var noti = await NotificationDataManager.Instance.GetNotification(group, tag, oldTicks);

            if (noti != null)
            {
                NotificationDataManager.Instance.MarkMessageThreadAsReplyFailed(tag, oldTicks, false, newTicks);
                await SendFlowMessage(new SendNotificationCommand(NotificationReplyMessage.CreateFromNotificationData(noti), newTicks));
            }
        }

        /// <summary>
        /// A model that already exists for the MAC is reused: it returns early if it is still
        /// connected and is restarted if it is not. A new model is created only for an unknown MAC.
        /// </summary>
        private async Task Connect(AuthenticatedCompanionDeviceInfoResult result)
        {
            if (this.sessionModels == null)
            {
                this.sessionModels = new List<NotificationSessionModel>();
            }

            if (this.sessionModels.Count != 0)
            {
                // For example, calling Start twice with the same MAC while connected leaves the
                // existing connection untouched.
                var sessionModel = this.sessionModels.FirstOrDefault(x => x.Mac == result.Mac);

                if (sessionModel != null)
                {
                    if (sessionModel.Connection != null && sessionModel.Connection.IsConnected)
                    {
                        return;
                    }

                    await sessionModel.Connection.Start(sessionModel.Mac, ValnoRiaSettings.ValnoRiaConnectionType);
                    return;
                }
            }

            // Handlers are attached before the model is added and started, so events raised by
            // Start already reach this class.
            var session = new NotificationSessionModel(result.Mac);

            session.Connection.PacketReady += this.ReceiveFlowMessage;

            session.Connection.Connected += this.Session_Connected;
            session.Connection.Disconnected += this.Session_Disconnected;
            session.Connection.ReconnectStatusChanged += this.Session_ReconnectStatusChanged;

            this.sessionModels.Add(session);

            await session.Connection.Start(result.Mac, ValnoRiaSettings.ValnoRiaConnectionType);
        }

        /// <summary>
        /// Session infos are published again first. Wi-Fi Direct and the clipboard are torn down
        /// only when the sending connection has a non-empty MacOrHostName.
        /// </summary>
        private async void Session_Disconnected(object sender, EventArgs e)
        {
            UpdateNotificationSessionInfos();

			// Unregister WiFiDirect Hostname
			if (!String.IsNullOrEmpty(((NotificationConnection)sender).MacOrHostName))
			{
				// to prevent file transfer after remote device disconnected
				await WiFiDirectConnector.Instance.Deinitialize(WiFiDirectDisconnectReason.BluetoothDisconnected);
				await ClipboardManager.Instance.WaitAndStopClipboard(true, ClipboardStatus.Closed, WiFiDirectDisconnectReason.BluetoothDisconnected);
			}

		}

        /// <summary>
        /// Records the target authentication version, clears the wait list, resets share progress
        /// and sends a handshake. The handshake carries the local system id and local Bluetooth
        /// address and goes to the connection's MacOrHostName. The reconnect status is then reset
        /// to None and the session infos are published.
        /// </summary>
        private async void Session_Connected(object sender, EventArgs e)
        {
            LogManager.Instance.Write(">->->->-> Connection Success!!! <-<-<-<-<");

            int targetAuthenticationVersion = ValnoRia.Settings.Authentication.AuthenticationLocalSettings.TargetAuthenticationProtocolVersion;
            
            VersionChecker.Instance.SetTargetDeviceAuthenticationVersion(targetAuthenticationVersion);


            var localDeviceId = LocalDeviceInformation.GetLocalSystemId();

            var btAddress = String.Empty;


            NotificationDataManager.Instance.ClearWaitList();
            await NotificationDataManager.Instance.InitializeShareProgress(null);

            btAddress = BluetoothInformation.ConvertPhysicalAddress(BluetoothController.GetLocalBluetoothAddress());
			

            var mac = ((NotificationConnection)sender).MacOrHostName;

			await this.SendFlowMessage(new SendHandshakeCommand(mac, localDeviceId, 
				btAddress, 
				FlowCommandType.RecvHandshakeCommand));

            AppServiceManager.OnReconnectStatusChanged(new ReconnectStatusChangedEventArgs(ReconnectStatus.None));
            UpdateNotificationSessionInfos();
        }

        /// <summary>
        /// A Failed status forgets the authenticated device and stops the whole session. The status
        /// is still forwarded, after Stop has finished.
        /// </summary>
        private async void Session_ReconnectStatusChanged(object sender, ReconnectStatusChangedEventArgs e)
        {
            if (e.Status == ReconnectStatus.Failed)
            {
                AuthenticationLocalSettings.AuthenticatedDevice = null;
                await this.Stop();
            }

            AppServiceManager.OnReconnectStatusChanged(e);
        }

		/// <summary>
		/// An empty MAC picks the first session, and only if it is connected; otherwise the MAC
		/// must match a connected session. With no match, the command is dropped without notice.
		/// </summary>
		internal async Task SendFlowMessage(SendFlowCommand command)
		{
			var session = this.GetNotificationSessionModel(command.GetMac());

			if (session == null)
			{
				return;
			}
			var sender = new FlowMessageSender(command);
			await sender.Send(session);
		}

		/// <summary>
		/// Always reports true, even when parsing threw. The exception is logged and its HResult
		/// goes to ProcessParsePacketError.
		/// </summary>
		private async Task<Boolean> ReceiveFlowMessage(BinaryReader br, String mac)
		{
			try
			{
				var receiver = new FlowMessageReceiver();

				receiver.Receive(br, mac);
			}
			catch (Exception e)
			{
				LogManager.Instance.Write("Exception : " + e.Message + ", Error Code : " + e.HResult.ToString("X"));
				await this.ProcessParsePacketError((UInt32)e.HResult);
			}

			return true;
		}

        /// <summary>
        /// Any other error code is only logged by the caller, and the session stays up.
        /// </summary>
        private async Task ProcessParsePacketError(UInt32 errorCode)
        {
            if (errorCode == LastBlockIncompleteInDecryptionErrorCode)
            {
                LogManager.Instance.Write("Decryption Failed - Maybe remote app is restarted.");

                AuthenticationLocalSettings.AuthenticatedDevice = null;
                await this.Stop();
            }
        }

        private NotificationSessionModel GetNotificationSessionModel(string mac)
        {
            if (String.IsNullOrEmpty(mac))
            {
                return GetConnectedSession();
            }
            else
            {
                return GetConnectedSession(mac);
            }
        }

        internal void MarkMessageThreadAsRead(String group, String tag, bool needEvent)
        {
            NotificationDataManager.Instance.MarkMessageThreadAsRead(group, tag, needEvent);
        }


        /// <summary>
        /// Returns an empty list rather than null when there are no sessions, and one info per
        /// model whether or not it is connected.
        /// </summary>
        internal List<NotificationSessionInfo> GetNotificationSessionInfos()
        {
            var infos = new List<NotificationSessionInfo>();

            if (!IsExistSession())
            {
                return infos;
            }

            foreach (var session in this.sessionModels)
            {
                infos.Add(NotificationSessionInfo.GetNotificationSessionInfo(session));
            }

            return infos;
        }

        /// <summary>
        /// An existing watcher is reused and pointed at the new path. Removing the handler before
        /// adding it keeps a single subscription when Start runs more than once. If setup throws,
        /// the watcher is disposed and left null, so no trigger events arrive and Stop skips it.
        /// </summary>
        [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
        public void RegisterFileWatcher(String path)
        {
            try
            {
          
                if (fileWatcher == null)
                {
                    fileWatcher = new FileSystemWatcher();
                }

                fileWatcher.Path = path;

                // Only changes to the trigger file raise events; other files in the folder are
                // ignored.
                fileWatcher.NotifyFilter = NotifyFilters.LastWrite | NotifyFilters.FileName | NotifyFilters.DirectoryName;
                fileWatcher.Filter = "reply_trigger.txt";

                // Add event handlers.
                fileWatcher.Changed -= new FileSystemEventHandler(OnChanged);
                fileWatcher.Changed += new FileSystemEventHandler(OnChanged);

                fileWatcher.EnableRaisingEvents = true;
            }

            catch (Exception)
            {
                if (fileWatcher != null)
                {
                    fileWatcher.Dispose();
                    fileWatcher = null;
                }
            }

            LogManager.Instance.Write("Finished");
        }

        /// <summary>
        /// The trigger file only signals a change; the command itself is read from reply_result.txt
        /// in the same watched folder.
        /// </summary>
        private async void OnChanged(object source, FileSystemEventArgs e)
        {
            LogManager.Instance.Write("(+)");

            // For a watched path of C:\x, this gives C:\x\reply_result.txt.
            var filePath = fileWatcher.Path + @"\reply_result.txt";

            try
            {
                await HandleCommandFromApp(filePath);
            }
            catch(Exception exception)
            {
                LogManager.Instance.Write("Exception : " + exception.Message);
                LogManager.Instance.Write(exception.StackTrace);
            }


            // The result file is truncated even when handling threw, so a bad command is not read
            // again on the next change event. FileMode.Open throws if the file is missing, and
            // that is logged.
            try
            {
                using (FileStream fileStream = new FileStream(filePath, FileMode.Open))
                {
                    fileStream.SetLength(0);
                }
            }
            catch (Exception exception)
            {
                LogManager.Instance.Write("Exception : " + exception.Message);
            }
        }


        /// <summary>
        /// The file is read before the session check, so it is read even when nothing will be sent.
        /// An empty file gives null bytes and nothing happens. The text is read as UTF-8,
        /// AES-decrypted, deserialized to a FlowMessage and dispatched by command type; types not
        /// listed are ignored.
        /// </summary>
        private async Task HandleCommandFromApp(string filePath)
        {
            var fileBytes = await GetCommandFileBytes(filePath);

            if (GetConnectedSession() == null)
            {
                AppServiceManager.RunDisconnectInfoService();
                return;
            }

			if (fileBytes == null)
			{
				return;
			}

			var decryptMessage = AesCryptography.Decrypt(Encoding.UTF8.GetString(fileBytes, 0, fileBytes.Length));
			var message = JsonDataSerializer.Deserialize<FlowMessage>(decryptMessage);

			var commandType = message.GetFlowCommandType();

			switch (commandType)
			{
				case FlowCommandType.RecvAlarmCommand:
					{
						// In fact, this command is related to two things, mute and off.
						// To use 'FlowMessage.Result', server must create two files that contains each command.
						await this.SendFlowMessage(new SendAlarmCommand(message.Result));
						break;
					}
				case FlowCommandType.RecvCallCommand:
					{
						// The call command is built from message.Result alone.
						await this.SendFlowMessage(new SendCallCommand(message.Result));
						break;
					}
				case FlowCommandType.RecvHotspotControlCommand:
					{
						await this.HandleHotspotCommandFromApp(message);
						break;
					}
				case FlowCommandType.RecvReplyCommand:
					{
						// For Notification Reply
                        var notificationDataContract = message.Body.Notification;
						// Reply checks for a connected session again and stores the sent text as a
						// local chat message.
						await Reply(NotificationReplyMessage.CreateFromNotificationDataContract(notificationDataContract));
						break;
					}
				case FlowCommandType.RecvTransferTestWiFiControlCommand:
					{
						// For Transfer test
						await this.SendFlowMessage(new SendTransferTestWiFiControlCommand(decryptMessage));
						break;
					}
			}
        }

		/// <summary>
		/// Returns null for a zero-length file. This matches OnChanged emptying the file after each
		/// command, so a later event on an empty file does nothing. A missing file makes
		/// GetFileFromPathAsync throw, and that is logged by OnChanged.
		/// </summary>
		private async Task<byte[]> GetCommandFileBytes(String filePath)
		{
			byte[] fileBytes = null;
			var file = await StorageFile.GetFileFromPathAsync(filePath);

			using (IRandomAccessStream fileStream = await file.OpenAsync(FileAccessMode.Read))
			{
				if (fileStream.Size > 0)
				{
					fileBytes = new Byte[fileStream.Size];
					using (DataReader reader = new DataReader(fileStream))
					{
						await reader.LoadAsync((uint)fileStream.Size);
						reader.ReadBytes(fileBytes);
					}
				}
			}

			return fileBytes;
		}

        /// <summary>
        /// DISABLE stops the hotspot. Any other result first checks availability, turns on Wi-Fi
        /// and starts the hotspot; the second Start argument is false only when Result is
        /// CheckPassword. A failed start sends nothing, and an unavailable hotspot shows the
        /// warning toast.
        /// </summary>
        private async Task HandleHotspotCommandFromApp(FlowMessage message)
        {
            if (message.Result == FlowMessageResult_Disable)
			{
				// terminated by user.
                HotspotControlManager.Instance.Stop(false, true);
            }
            else if (await HotspotControlManager.Instance.CheckHotspotAvailability())
            {
                RadioController.TurnOnWiFi();

                var success = (await HotspotControlManager.Instance.Start(true, message.Result != FlowMessageResult_CheckPassword, true));

                if (success)
                {
                    await this.SendFlowMessage(new SendHotspotControlCommand(true,true));
                    UpdateNotificationSessionInfos();
                }
            }
            else
            {
                HotspotControlManager.Instance.ShowToast(true, FlowMessageResult_WarningNeedCheck);
            }
        }

        /// <summary>
        /// True only when the list exists and holds at least one model.
        /// </summary>
        private bool IsExistSession()
        {
            if (this.sessionModels != null)
            {
                if (this.sessionModels?.Count == 0)
                {
                    return false;
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns null rather than an empty list when no model is connected.
        /// </summary>
        private List<NotificationSessionModel> GetConnectedSessions()
        {
            if (!IsExistSession())
            {
                return null;
            }

            var connectedSessions = this.sessionModels.Where(x => x.Connection.IsConnected);

            if (connectedSessions == null)
            {
                return null;
            }

            if (connectedSessions.Count() == 0)
            {
                return null;
            }

            return connectedSessions.ToList();
        }

        /// <summary>
        /// Only the first model is checked. For example, if the first model is disconnected and the
        /// second is connected, the result is still null.
        /// </summary>
        public NotificationSessionModel GetConnectedSession()
        {
            if (!IsExistSession())
            {
                return null;
            }

            var session = this.sessionModels.FirstOrDefault();

            if (!session.Connection.IsConnected)
            {
                return null;
            }

            return this.sessionModels.FirstOrDefault();
        }

        /// <summary>
        /// Returns null when no model has this MAC or the matching model is not connected.
        /// </summary>
        public NotificationSessionModel GetConnectedSession(String mac)
        {
            if (!IsExistSession())
            {
                return null;
            }

            var session = this.sessionModels.FirstOrDefault(x => x.Mac == mac);

            if (session == null)
            {
                return null;
            }

            if (!session.Connection.IsConnected)
            {
                return null;
            }

            return session;
        }

        /// <summary>
        /// Same lookup as GetConnectedSession(mac), but it requires IsConnecting instead of
        /// IsConnected.
        /// </summary>
        public NotificationSessionModel GetConnectingSession(string mac)
        {
            if (!IsExistSession())
            {
                return null;
            }

            var session = this.sessionModels.FirstOrDefault(x => x.Mac == mac);

            if (session == null)
            {
                return null;
            }

            if (!session.Connection.IsConnecting)
            {
                return null;
            }

            return session;
        }
    }
}
