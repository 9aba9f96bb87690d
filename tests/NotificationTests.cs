/*
 * Checks the phone-notification path through the library's own classes. It covers how a session
 * frames and encrypts a message, how a notification body becomes display data with its images
 * written to the test folder, and which toast maker each category gets. UseSession sets the shared
 * authenticated device and the target authentication version, then creates the cipher. Dispose
 * puts both back, because they are static settings that outlive each test instance.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Quavilor.Data.Json;
using Quavilor.Toast;
using Quavilor.ValnoRia.Notification.Data;
using Quavilor.ValnoRia.Notification.DataContracts;
using Quavilor.ValnoRia.Notification.DataConverter;
using Quavilor.ValnoRia.Notification.Messages;
using Quavilor.ValnoRia.Notification.Receiver;
using Quavilor.ValnoRia.Notification.Sender;
using Quavilor.ValnoRia.Notification.Toast.Maker;
using Quavilor.ValnoRia.Security.Cipher;
using Quavilor.ValnoRia.Settings.Authentication;
using Quavilor.ValnoRia.Version;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The notification session's frames and cipher, the parsing of a phone notification and the
    /// toasts, through Quavilor.ValnoRia.Notification's own classes.
    /// </summary>
    public class NotificationTests : IDisposable
    {
        private static readonly string Folder = TestData.Folder;
        /// <summary>
        /// Thirty-two key bytes, 1 through 32. The session and the ciphers built directly in the
        /// cipher test share them, so their outputs can be compared byte for byte.
        /// </summary>
        private static readonly byte[] SessionKey = Enumerable.Range(1, 32).Select(i => (byte)i).ToArray();

        /// <summary>
        /// Read when xUnit builds the instance for a test, before the test changes it, so Dispose
        /// can restore the version found at the start.
        /// </summary>
        private readonly int authenticationVersion = VersionChecker.Instance.GetTargetDeviceAuthenticationVersion();

        /// <summary>
        /// Without this reset the static device and version would carry this test's session key and
        /// mode into later tests.
        /// </summary>
        public void Dispose()
        {
            AuthenticationLocalSettings.AuthenticatedDevice = null;
            VersionChecker.Instance.SetTargetDeviceAuthenticationVersion(authenticationVersion);
        }

        /// <summary>
        /// The device and version are set before Create. The cipher test shows Encrypt following
        /// whichever version was set when Create last ran.
        /// </summary>
        private static void UseSession(double authenticationVersion)
        {
            AuthenticationLocalSettings.AuthenticatedDevice = new AuthenticatedDeviceInfo("A1", "127.0.0.1", "127.0.0.1", SessionKey, DeviceKind.Phone);
            VersionChecker.Instance.SetTargetDeviceAuthenticationVersion(authenticationVersion);
            FlowMessageCipher.Create();
        }

        private static byte[] Png(Color color)
        {
            // An 8×8 image with one pixel set. The same bytes serve as the payload sent and as the
            // content expected on disk.
            using (var bitmap = new Bitmap(8, 8))
            using (var stream = new MemoryStream())
            {
                bitmap.SetPixel(4, 4, color);
                bitmap.Save(stream, ImageFormat.Png);
                return stream.ToArray();
            }
        }

        [Fact]
        public async Task FrameFromTheSenderIsReadBackAndDispatchedToItsCommand()
        {
            UseSession(13);
            var frame = new MemoryStream();
            new FlowMessageSender(null).ToBuffer(new BinaryWriter(frame), JsonDataSerializer.Serialize(new FlowMessage { Cmd = nameof(FlowCommandType.RecvHdmiInfoCommand) }));
            var bytes = frame.ToArray();
            // The frame starts with a four-byte big-endian length that counts the whole frame,
            // header included. For example, bytes 0,0,1,4 give (1 << 8) | 4 = 260, and the array
            // must then be 260 bytes long.
            Assert.Equal(bytes.Length, (bytes[0] << 24) | (bytes[1] << 16) | (bytes[2] << 8) | bytes[3]);

            var receiver = new FlowMessageReceiver();
            // The receiver reads from a fresh stream holding exactly what the sender wrote. The
            // command name inside the message decides which command type it builds.
            await receiver.Receive(new BinaryReader(new MemoryStream(bytes)), "02:00:00:00:00:01");

            Assert.IsType<RecvHdmiInfoCommand>(receiver.Command);
        }

        [Fact]
        public void CipherIsCbcFromAuthenticationVersion13AndCtrBelow()
        {
            var plain = Encoding.UTF8.GetBytes("{\"CMD\":\"RecvHdmiInfoCommand\"}");

            UseSession(13);
            // Each check compares two separate Encrypt calls, so it holds only while each mode
            // gives the same output for the same key and input.
            Assert.Equal(new AesCbcPkcs5PaddingCipher(SessionKey).EncryptData(plain), FlowMessageCipher.Encrypt(plain));
            UseSession(12);
            Assert.Equal(new AesCtrNoPaddingCipher(SessionKey).EncryptData(plain), FlowMessageCipher.Encrypt(plain));
        }

        [Fact]
        public void NotificationBodyIsParsedWithItsImagesAndMmsParts()
        {
            var png = Convert.ToBase64String(Png(Color.Red));
            var body = JsonDataSerializer.Deserialize<FlowMessageBody>(
                "{\"notificationData\":{\"type\":3,\"packageName\":\"com.example.chat\",\"applicationName\":\"Chat\",\"title\":\"Kim\"," +
                "\"text\":\"See you\",\"ticks\":636000000000000001,\"hasSound\":true,\"isMMS\":true," +
                "\"icon\":\"" + png + "\",\"iconHashCode\":11,\"largeIcon\":\"" + png + "\",\"largeIconHashCode\":22," +
                "\"smallIcon\":\"" + png + "\",\"smallIconHashCode\":33,\"MMSContentsData\":[" +
                "{\"mContentsType\":\"image/png\",\"mContentsFileName\":\"photo.png\",\"mContentsString\":\"" + png + "\",\"mContentsHashCode\":44}," +
                "{\"mContentsType\":\"text/plain\",\"mContentsFileName\":\"note.txt\",\"mContentsString\":\"Hello\",\"mContentsHashCode\":55}]}}");

            // GetData writes the decoded images into the test folder and returns their names
            // relative to it.
            var data = ValnoRiaDataConverter.Create(body.Notification).GetData();

            Assert.Equal(new object[] { NotificationCategory.General, "Chat", "Kim", "See you" }, new object[] { data.NotiCategory, data.AppDisplayName, data.Title, data.Content });
            // Each name is noti_, then the hash code, then the ticks: icon hash 11 gives
            // noti_11_636000000000000001.png. The profile image takes the large icon's 22, and the
            // combined image takes the small icon's name with _m added.
            Assert.Equal(new[] { "noti_11_636000000000000001.png", "noti_22_636000000000000001.png", "noti_33_636000000000000001.png", "noti_33_636000000000000001_m.png" },
                new[] { data.IconPath, data.ProfileImagePath, data.SmallIconPath, data.ProfileImageWithIconPath });
            // The stored icon is compared with a freshly made copy, so it must be written as
            // decoded, not re-encoded.
            Assert.Equal(Png(Color.Red), File.ReadAllBytes(Path.Combine(Folder, data.IconPath)));
            using (var combined = new Bitmap(Path.Combine(Folder, data.ProfileImageWithIconPath)))
            {
                // The combined image keeps the profile image's 8×8 size.
                Assert.Equal(new Size(8, 8), combined.Size);
            }

            var parts = JsonDataSerializer.Deserialize<List<MMSData>>(data.SerializedMMSDataList);
            // Each line is Type, FileName, DisplayFileName and Text joined by spaces. The image
            // part has no text, so its line ends in a space. The text part has no stored file,
            // which leaves two spaces after Text.
            Assert.Equal(new[] { "Image noti_44_636000000000000001.png photo.png ", "Text  note.txt Hello" },
                parts.Select(p => (MMSContentsType)p.Type + " " + p.FileName + " " + p.DisplayFileName + " " + p.Text));
            Assert.Equal(Png(Color.Red), File.ReadAllBytes(Path.Combine(Folder, parts[0].FileName)));
        }

        [Fact]
        public void ToastMakersBuildTheGeneralCallAlarmAndFileToasts()
        {
            // Show runs before GetToast, so the toast is read only after the maker has shown it.
            ToastData Show<T>(ToastMaker<T> maker) where T : IInterProcessMessage
            {
                maker.Show();
                return maker.GetToast();
            }

            // Every maker gets the same notification, so only the category decides which maker the
            // factory returns.
            ToastMaker<NotificationMessage> Maker(NotificationCategory category) =>
                ToastMakerFactory<NotificationMessage>.GetToastMaker(new NotificationToastMakerFactory(new NotificationMessage.NotificationMessageBuilder()
                    .SetNotificationData(new NotificationData { NotiCategory = category, PackageName = "com.example.chat", Title = "Kim", Content = "See you", Group = "g", Tag = "1", IsSnoozeEnabled = true })
                    .Build()));

            var general = Maker(NotificationCategory.General);
            Assert.IsType<GeneralNotificationToastMaker>(general);
            var toast = Show(general);
            Assert.Equal(new[] { "Kim", "See you" }, new[] { toast.TitleText }.Concat(toast.BodyStrings));

            var call = Maker(NotificationCategory.IncomingCall);
            Assert.IsType<IncomingCallToastMaker>(call);
            toast = Show(call);
            // For an incoming call, fixed text replaces the title and the content becomes the
            // single body line.
            Assert.Equal(new object[] { ScenarioOption.IncomingCall, "Incoming call", "See you" }, new object[] { toast.Scenario, toast.TitleText, toast.BodyStrings.Single() });

            var alarm = Maker(NotificationCategory.Alarm);
            Assert.IsType<AlarmToastMaker>(alarm);
            toast = Show(alarm);
            // With snooze enabled, the alarm offers two actions in order: Dismiss, then Snooze.
            Assert.Equal(new object[] { ScenarioOption.Alarm, "Kim", "Dismiss", "Snooze" }, new object[] { toast.Scenario, toast.TitleText }.Concat(toast.Actions.Select(a => a.Content)));

            var file = ToastMakerFactory<FileMessage>.GetToastMaker(new FileToastMakerFactory(new FileMessage.FileMessageBuilder()
                .SetSucceedCount(3).SetFileNames(new[] { "a.txt", "b.txt", "c.txt" }).Build()));
            toast = Show(file);
            // With three files, the body gives the first name and the count of the rest: a.txt and
            // 3 − 1 = 2 more.
            Assert.Equal(new[] { "Files received", "a.txt and 2 more" }, new[] { toast.TitleText }.Concat(toast.BodyStrings));
        }
    }
}
