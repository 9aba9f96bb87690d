/*
 * Runs file, text, URL, drag and clipboard sharing end to end. Each test starts a service session,
 * drives the service through Call with the arguments the app would pass, then checks four things:
 * what reaches the phone side, the callbacks raised back to the app, the stored notification
 * records, and the toast history. xUnit builds a new instance for each test, so each test gets its
 * own phone-side folder and its own running process named ValnoRia, killed in Dispose. Results
 * that arrive asynchronously are polled with WaitUntil rather than asserted at once.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using ConnectionManagerService;
using Phone;
using Quavilor.ApplicationModel.AppService;
using Quavilor.Data.Json;
using Quavilor.Foundation.Diagnostics;
using Quavilor.ValnoRia.Notification.Configuration;
using Quavilor.ValnoRia.Notification.Data;
using Quavilor.ValnoRia.Notification.DataContracts;
using Quavilor.ValnoRia.Notification.Managers;
using Quavilor.ValnoRia.Notification.Messages;
using Quavilor.ValnoRia.Settings;
using Quavilor.ValnoRia.Settings.Authentication;
using Windows.ApplicationModel.AppService;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Windows.UI.Notifications;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The sharing jobs of ConnectionManagerService through ChildService as the program joins it,
    /// with the phone stand-in's notification channel and file transfer on free ports.
    /// </summary>
    public class SharingTests : ServiceSession
    {
        /// <summary>
        /// A fresh GUID per test instance keeps the bytes received on the phone side from mixing
        /// between tests.
        /// </summary>
        private readonly string phoneFolder = Path.Combine(TestData.Folder, "PhoneFiles-" + Guid.NewGuid().ToString("N"));
        private readonly FileTransfer phoneFiles;
        private readonly Process appProcess;

        public SharingTests()
        {
            // Runs after the base constructor, so the phone channel and phone it is built on
            // already exist.
            phoneFiles = new FileTransfer(phoneChannel, phone, phoneFolder);

            // The app's own process, which the service looks for by name before it reports a
            // finished transfer.
            var appFile = Path.Combine(TestData.Folder, "ValnoRia");
            // The copy is made only once because TestData.Folder is shared by the whole run; later
            // instances reuse the existing file.
            if (!File.Exists(appFile))
            {
                // A copy of sleep under the app's name gives the service a process it can find by
                // that name.
                File.Copy("/bin/sleep", appFile);
            }

            // The argument 600 keeps the sleep process alive for ten minutes, longer than any test
            // here.
            appProcess = Process.Start(appFile, "600");
        }

        public override void Dispose()
        {
            // Killed before the base session is disposed.
            appProcess.Kill();
            base.Dispose();
        }

        /// <summary>
        /// Each call uses its own folder, so two tests can share a file name such as pic.jpg
        /// without clashing.
        /// </summary>
        private static string NewFile(string name, int size)
        {
            var folder = Path.Combine(TestData.Folder, "PC-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            var path = Path.Combine(folder, name);
            // Byte i is (i * 31 + size) cut to its low 8 bits, so files of different sizes differ
            // in content. For size 10 the file starts 10, 41, 72.
            File.WriteAllBytes(path, Enumerable.Range(0, size).Select(i => (byte)(i * 31 + size)).ToArray());
            return path;
        }

        /// <summary>
        /// Returns the first stored record whose ShareID matches, or null when none exists yet,
        /// which is why callers use ?. while waiting. The tests pass package or share ids here, not
        /// per-file ids. Result blocks until the list loads.
        /// </summary>
        private static NotificationData StoredFile(Guid shareId) =>
            NotificationDataManager.Instance.GetNotificationDataList(true).Result.FirstOrDefault(n => n.ShareID == shareId.ToString());

        /// <summary>
        /// Counts only file-transfer toasts, found by the prefix of their launch attribute. History
        /// persists between tests, so callers compare against a count taken before the action.
        /// </summary>
        private static int FileToasts() =>
            ToastNotificationManager.History.GetHistory().Count(t => t.Content.DocumentElement.GetAttribute("launch").StartsWith("Category=FileTransfer;"));

        /// <summary>
        /// The app's calls that share the files from the PC; gives their paths as the app gives them.
        /// </summary>
        private List<string> ShareFromThePc(string[] files, Guid packageId, List<Guid> shareIds, List<Guid> uniqueIds)
        {
            // A file that does not exist is reported with a size of 1000, so a missing path still
            // gets a plausible size.
            var sizes = files.Select(f => File.Exists(f) ? (ulong)new FileInfo(f).Length : 1000UL).ToList();
            var empties = files.Select(f => string.Empty).ToList();
            var noFolders = files.Select(f => Guid.Empty).ToList();

            // The app gives Windows paths, which the service splits at backslashes.
            var paths = files.Select(f => f.Replace('/', '\\')).ToList();
            var names = files.Select(Path.GetFileName).ToList();
            // AddFileContents must come first: the tag it returns is the last argument to
            // StartFileSharing. The current ticks serve as the creation time.
            var tag = (string)Call("AddFileContents", packageId, DateTime.Now.Ticks.ToString(), paths, sizes, shareIds, noFolders, empties, uniqueIds, names, empties, true);
            Call("StartFileSharing", "Files", string.Empty, shareIds, noFolders, packageId, paths, sizes, names, empties, true, new Point(-1, -1), uniqueIds, new List<string>(), tag);
            return paths;
        }

        [Fact]
        public void FileShareFromThePcReachesThePhoneWithTheSameBytesAndIsRecorded()
        {
            StartSession();
            var files = new[] { NewFile("a.bin", 700000), NewFile("b.txt", 1234) };
            var bytes = files.Select(File.ReadAllBytes).ToList();
            var packageId = Guid.NewGuid();
            var shareIds = new List<Guid> { Guid.NewGuid(), Guid.NewGuid() };
            var uniqueIds = new List<Guid> { Guid.NewGuid(), Guid.NewGuid() };
            var paths = ShareFromThePc(files, packageId, shareIds, uniqueIds);

            // Waiting for the first progress callback makes sure the transfer is running while the
            // sharing flag and file count are read.
            NextCallback("OnFileTransferProgressChanged");
            Assert.Equal(new object[] { true, 2 }, new[] { Call("IsFileSharing"), Call("GetSharingFilesCount") });
            // The finished callback carries 0 here, as in the other completed transfers in this
            // class.
            Assert.Equal("OnFileTransferFinished 0", NextCallback("OnFileTransferFinished"));
            // Files arrive in the phone folder under their bare names, so they are compared byte
            // for byte with the originals.
            Assert.Equal(bytes, files.Select(f => File.ReadAllBytes(Path.Combine(phoneFolder, Path.GetFileName(f)))));
            // The Sent record appears after the finished callback, so it is polled; once it
            // exists, sharing is expected to be idle with a count of 0.
            WaitUntil(() => StoredFile(packageId)?.FileTransferStatus == FileShareStatus.Sent);
            Assert.Equal(new object[] { false, 0 }, new[] { Call("IsFileSharing"), Call("GetSharingFilesCount") });

            Call("RequestWaitingFileShareStatus", packageId.ToString());
            Assert.Contains(packageId.ToString(), NextCallback("OnCurrentFileStatusReceived"));
            // Hands the service the JSON update the app sends, setting a token only for the second
            // file's share id. The first file's record is left unchanged.
            Call("UpdateFileDataToDatabase", "{\"PackageId\":\"" + packageId + "\",\"Details\":[{\"ShareId\":\"" + shareIds[1] + "\",\"Token\":\"token-b\"}]}");
            WaitUntil(() => StoredFile(packageId).Files.Single(f => f.UniqueId == uniqueIds[1]).FileToken == "token-b");

            // Two removal paths are checked: the first file is marked directly, the second is
            // deleted from disk and found by CheckPackageFilesExist.
            Call("SetIsRemovedFile", uniqueIds[0].ToString(), true);
            WaitUntil(() => StoredFile(packageId).Files.Single(f => f.UniqueId == uniqueIds[0]).IsRemovedFile);
            File.Delete(files[1]);
            Call("CheckPackageFilesExist", packageId.ToString());
            WaitUntil(() => StoredFile(packageId).Files.Single(f => f.UniqueId == uniqueIds[1]).IsRemovedFile);
            // Takes the backslash form of the path, as returned by ShareFromThePc, and must report
            // false now that the file is gone.
            Assert.Equal(false, Call("CheckFileExist", paths[1]));
            Call("CheckFilesExist");

            Call("SetFileSharing", true);
            Assert.Equal(true, Call("IsFileSharing"));
            Call("SetFileSharing", false);
            Assert.Equal(false, Call("IsFileSharing"));
            // With an empty path the service still reports a positive free space.
            Assert.True((long)Call("GetFreeSpace", string.Empty) > 0);
        }

        [Fact]
        public void FileShareFromThePcOfAMissingFileFailsAtOnceWithItsToastAndIsRecorded()
        {
            StartSession();
            var toasts = FileToasts();
            var packageId = Guid.NewGuid();
            // The path never exists, so ShareFromThePc reports a size of 1000 for it.
            ShareFromThePc(new[] { Path.Combine(TestData.Folder, "missing.bin") }, packageId, new List<Guid> { Guid.NewGuid() }, new List<Guid> { Guid.NewGuid() });

            // Exactly one new file-transfer toast is expected, counted against the baseline taken
            // before sharing.
            WaitUntil(() => FileToasts() == toasts + 1);
            WaitUntil(() => StoredFile(packageId)?.FileTransferStatus == FileShareStatus.SendingCanceled);
        }

        [Fact]
        public void CancelFileTransferStopsARunningTransferAndCleanUpRecordsTheAppsStatus()
        {
            // A phone that answers the transfer start but reads only the first byte holds the PC's
            // sending of a file larger than the loopback socket buffers.
            using (var holding = new NotificationChannel(phone, true))
            {
                var received = new BlockingCollection<FlowMessage>();
                holding.Received += json => received.Add(JsonDataSerializer.Deserialize<FlowMessage>(json));
                // Pointing the notification port at this channel makes the service talk to it
                // instead of the session's usual phone channel. StartService is called directly
                // because StartSession would use the default port.
                ValnoRiaSettings.NotificationPortNumber = holding.Port;
                Call("StartService");
                // Polls until the phone's announced protocol version is at least 14, meaning the
                // channel handshake has completed.
                WaitUntil(() => (bool)Call("IsTargetDeviceNotificationVersionEqualOrHigherThanThisVersion", 14));
                var packageId = Guid.NewGuid();
                var shareIds = new List<Guid> { Guid.NewGuid() };
                // 16 << 20 is 16 MiB (16,777,216 bytes), far more than a 4096-byte receive buffer
                // and the send buffer can hold, so the sender stays blocked.
                ShareFromThePc(new[] { NewFile("held.bin", 16 << 20) }, packageId, shareIds, new List<Guid> { Guid.NewGuid() });

                var sockets = new Dictionary<string, TcpClient>();
                FlowMessage message;
                // Connects to every socket server the service announces until the transfer start
                // arrives. If 20 seconds pass with no message, the loop stops and the assertion
                // below fails the test.
                while (received.TryTake(out message, 20000) && message.Cmd != nameof(FlowCommandType.RecvSocketTransferStartCommand))
                {
                    if (message.Cmd == nameof(FlowCommandType.RecvSocketServerOpenedCommand))
                    {
                        var server = message.Body.SocketServerInfo;
                        // A small receive buffer keeps the PC's writes blocked once it fills.
                        sockets[server.Type] = new TcpClient { ReceiveBufferSize = 4096, ReceiveTimeout = 20000 };
                        sockets[server.Type].Connect(server.Address, server.Port);
                    }
                }

                Assert.Equal(nameof(FlowCommandType.RecvSocketTransferStartCommand), message.Cmd);
                // Sending the same start message back is this channel's answer that lets the PC
                // begin writing.
                holding.Send(JsonDataSerializer.Serialize(message)).Wait();
                // Reading one byte proves data started to flow; nothing more is read, so the
                // transfer stays in progress for the cancel.
                sockets["FILE_SHARE"].GetStream().ReadByte();
                Assert.Equal(true, Call("IsFileSharing"));
                Call("CancelFileTransfer", new List<string>(), false);
                // Drains any other messages until the stop command, with the same 20-second limit
                // per message.
                while (received.TryTake(out message, 20000) && message.Cmd != nameof(FlowCommandType.RecvShareStopCommand))
                {
                }

                Assert.Equal(nameof(FlowCommandType.RecvShareStopCommand), message.Cmd);
                Assert.Equal("OnFileTransferFinished 0", NextCallback("OnFileTransferFinished"));
                WaitUntil(() => !(bool)Call("IsFileSharing"));

                // Records SendingCanceled as the app's status for the single share id, then the
                // stored file record must reflect it.
                Call("CleanUpFileTransferStatus", shareIds, new List<int> { (int)FileShareStatus.SendingCanceled }, true);
                WaitUntil(() => StoredFile(packageId).Files.Single().FileTransferStatus == FileShareStatus.SendingCanceled);
                sockets.Values.ToList().ForEach(socket => socket.Close());
            }
        }

        [Fact]
        public void FileShareFromThePhoneLandsInTheIncomingFolderAndShowsAFileToast()
        {
            StartSession();
            var file = NewFile("photo.jpg", 600000);
            // A snapshot of the existing FileTransfer_*.txt files lets the newly written one be
            // picked out with Except.
            var before = Directory.GetFiles(TestData.Folder, "FileTransfer_*.txt");
            phoneFiles.SendFile(file).Wait();

            // The app, launched by the service, reads what to receive and asks for it.
            string[] saved = null;
            // The assignment inside the lambda keeps the matching file list for use after the
            // wait.
            WaitUntil(() => (saved = Directory.GetFiles(TestData.Folder, "FileTransfer_*.txt").Except(before).ToArray()).Length == 1);
            var info = JsonDataSerializer.Deserialize<FileTransferInfo>(File.ReadAllText(saved[0]));
            // Feeds every field of the saved info back in the order the app uses. The final false
            // marks receiving, where the PC share path passes true.
            var tag = (string)Call("AddFileContents", info.PackageId, info.CreatedTicks, info.FileNames, info.FileSizes, info.FileGuids, info.FolderGuids, info.FileTokens, info.UniqueIds, info.RelativeFilePaths, info.DropFolderPaths, false);
            Call("StartFileSharing", string.Empty, string.Empty, info.FileGuids, info.FolderGuids, info.PackageId, info.FileNames, info.FileSizes, info.RelativeFilePaths, info.DropFolderPaths, false, info.DropPoint, info.UniqueIds, info.IvStrings, tag);

            Assert.Equal("OnFileTransferFinished 0", NextCallback("OnFileTransferFinished"));
            // The received file lands in the incoming folder under its original name with
            // identical bytes.
            Assert.Equal(File.ReadAllBytes(file), File.ReadAllBytes(Path.Combine(FlowFolders.GetFlowFolderPath().Result, "photo.jpg")));
            WaitUntil(() => FileToasts() > 0);
        }

        [Fact]
        public void TextAndUrlSharesReachThePhoneAreAcknowledgedAndThePhonesShowTheirToasts()
        {
            StartSession();
            var textId = Guid.NewGuid();
            Call("SendShareContent", "TEXT", "Note", "Buy milk", textId, Guid.NewGuid(), DateTime.Now.Ticks.ToString());
            // NextPhoneCommand matches on the command and the share id, and the text body must be
            // present in the JSON sent.
            Assert.Contains("\"body\":\"Buy milk\"", NextPhoneCommand("RecvShareStartCommand", textId.ToString()));
            WaitUntil(() => StoredFile(textId)?.FileTransferStatus == FileShareStatus.Sent);

            var urlId = Guid.NewGuid();
            var urlItem = Guid.NewGuid();
            Call("SendShareContent", "URL", string.Empty, "http://127.0.0.1/page", urlId, urlItem, DateTime.Now.Ticks.ToString());
            NextPhoneCommand("RecvShareStartCommand", urlId.ToString());
            WaitUntil(() => StoredFile(urlId)?.FileTransferStatus == FileShareStatus.Sent);
            // The OG data is keyed by the item id, yet it shows up on the record stored under the
            // share id.
            Call("SaveOgData", urlItem, "Page", "A page", "http://127.0.0.1/page");
            WaitUntil(() => StoredFile(urlId)?.OgTitle == "Page" && StoredFile(urlId).OgDescription == "A page");
            Call("CancelShareContent", urlId.ToString());
            WaitUntil(() => StoredFile(urlId).FileTransferStatus == FileShareStatus.SendingCanceled);

            var fromPhone = Guid.NewGuid();
            // A URL share coming from the phone is answered with a transfer-completed command with
            // remainCnt -1, and its toast launches the URL itself.
            phoneChannel.Send("{\"CMD\":\"RecvShareStartCommand\",\"VERSION\":14,\"BODY\":{\"shareContentsDataList\":[{\"contentType\":\"URL\",\"shareId\":\"" + fromPhone + "\",\"textInfoData\":{\"title\":\"\",\"body\":\"http://127.0.0.1/news\"}}]}}").Wait();
            Assert.Contains("\"remainCnt\":-1", NextPhoneCommand("RecvSocketTransferCompletedCommand", fromPhone.ToString()));
            WaitUntil(() => ToastNotificationManager.History.GetHistory().Any(t => t.Content.DocumentElement.GetAttribute("launch") == "http://127.0.0.1/news"));
        }

        [Fact]
        public void DragFromThePhoneReachesTheAppAndIsAnswered()
        {
            StartSession();
            phoneChannel.Send("{\"CMD\":\"RecvDragStartCommand\",\"VERSION\":14,\"BODY\":{\"dragStartData\":{\"fileList\":[{\"fileName\":\"pic.jpg\",\"fileSize\":1234}],\"thumbnail\":\"\"}}}").Wait();
            // Strips the callback name so the remaining payload can be handed back unchanged to
            // ReturnDragStart.
            var drag = NextCallback("OnDragStart").Substring("OnDragStart ".Length);
            Assert.Contains("pic.jpg", drag);

            // The watcher on every drive can't start here (Mono walks /proc from the root and is
            // refused), so no drop is seen; the calls still answer.
            Call("RegisterFileWatcher", "~ValnoRia.tmp");
            Call("SetDropProcessInformation");
            Call("ReturnDragStart", drag);
            // Answering the drag sends the same file list back to the phone.
            Assert.Contains("pic.jpg", NextPhoneCommand("RecvDragStartCommand"));
            Call("DeregisterFileWatcher", true, string.Empty);

            var dropped = NewFile("pic.jpg", 10);
            // RemoveFile deletes asynchronously, so the file's absence is polled.
            Call("RemoveFile", dropped);
            WaitUntil(() => !File.Exists(dropped));
        }

        [Fact]
        public void ClipboardStartsOnTheClipboardSocketTakesThePhonesDataAndStops()
        {
            StartSession();
            Call("StartClipboard", false);
            // Starting the clipboard sends the phone a sync command with isSync true before the
            // CLIPBOARD socket is announced.
            Assert.Contains("\"isSync\":true", NextPhoneCommand("RecvClipdataSyncCommand"));
            NextPhoneCommand("RecvSocketServerOpenedCommand", "\"CLIPBOARD\"");
            WaitUntil(() => (int)Call("GetClipboardStatus") == (int)ClipboardStatus.Connected);
            Assert.Equal(true, Call("IsClipboardOn"));
            // The status callback carries the numeric value of Connected.
            NextCallback("OnClipboardStatusChanged", ((int)ClipboardStatus.Connected).ToString());

            // Only delivery is exercised here. Stopping afterwards must still send isSync false.
            phoneChannel.Send("{\"CMD\":\"RecvClipdataSyncCommand\",\"VERSION\":14,\"BODY\":{\"clipboardSyncData\":{\"isSync\":true,\"type\":1,\"clipData\":\"hello\"}}}").Wait();

            Call("StopClipboard");
            Assert.Contains("\"isSync\":false", NextPhoneCommand("RecvClipdataSyncCommand"));
            WaitUntil(() => !(bool)Call("IsClipboardOn"));
        }

        [Fact]
        public void ClipboardOverWiFiDirectTakesThePhonesDataOnceItsSocketIsUp()
        {
            new Radios(phone, phoneChannel, TestData.Folder);
            StartSession();
            // Set after the session starts and before StartClipboard, so the clipboard goes over
            // Wi-Fi Direct; the phone first receives a Wi-Fi Direct start-member command.
            ValnoRiaSettings.ValnoRiaConnectionType = ValnoRiaConnectionType.WiFiDirect;
            Call("StartClipboard", false);
            NextPhoneCommand("RecvWidiStartMemberCommand");
            NextPhoneCommand("RecvSocketServerOpenedCommand", "\"CLIPBOARD\"");
            WaitUntil(() => (int)Call("GetClipboardStatus") == (int)ClipboardStatus.Connected);

            // Only log text written after this point is searched, so entries from earlier tests
            // cannot satisfy the wait.
            var logged = File.ReadAllText(TestData.LogFile).Length;
            phoneChannel.Send("{\"CMD\":\"RecvClipdataSyncCommand\",\"VERSION\":14,\"BODY\":{\"clipboardSyncData\":{\"isSync\":true,\"type\":1,\"clipData\":\"hello\"}}}").Wait();
            // The only sign of receipt here is the [ReceiveClipboard] entry in the log.
            WaitUntil(() => File.ReadAllText(TestData.LogFile).Substring(logged).Contains("[ReceiveClipboard]"));
            Call("StopClipboard");
        }

        [Fact]
        public void ClipboardStartedWithSavingReachesConnectedAndStoresTheSetting()
        {
            // A companion device must be registered before the session starts so that
            // StartClipboard(true) has a device whose settings it can save to.
            AuthenticationLocalSettings.AppCompanionDevices = new List<CompanionDeviceInfo> { new CompanionDeviceInfo("A1", "Phone", new ConfigData(null, new byte[0], QuavilorPassType.Unknown, DeviceKind.Phone, 0x020000000001UL, 13), string.Empty) };
            StartSession();
            Call("StartClipboard", true);
            NextCallback("OnClipboardStatusChanged", ((int)ClipboardStatus.Connected).ToString());
            Assert.Equal((int)ClipboardStatus.Connected, Call("GetClipboardStatus"));
            // Passing true to StartClipboard saves IsClipboardOn on the authenticated device.
            Assert.True(AuthenticationLocalSettings.FindAuthenticatedCompanionDevice().Settings.IsClipboardOn);

            Call("StopClipboard");
            // Stopping reports ClosedByUser, and the saved setting is cleared afterwards.
            NextCallback("OnClipboardStatusChanged", ((int)ClipboardStatus.ClosedByUser).ToString());
            WaitUntil(() => !AuthenticationLocalSettings.FindAuthenticatedCompanionDevice().Settings.IsClipboardOn);
        }
    }
}
