/*
 * Defines the SQLite-persisted notification record, whose primary key is UniqueID and whose Files
 * rows are cascaded on read, insert and delete. It also offers a factory that builds "defer"
 * records for shared text, URLs and files. The factory stamps each record with the current local
 * time, the shared-content filter name and group, the sender from settings and the device type
 * from GetDeviceType. It then derives FileTransferStatus from the category and size, picks a
 * receive folder for incoming files, and copies optional identifiers only when they are non-empty.
 * SwallowCopy gives a shallow copy that shares the Files list with the original.
 */
using Quavilor.Data.SQLite.Extensions.Attributes;
using Quavilor.ValnoRia.Notification.Configuration;
using Quavilor.ValnoRia.Notification.Managers;
using Quavilor.ValnoRia.Settings;
using Quavilor.ValnoRia.Settings.Authentication;
using System;
using System.Collections.Generic;
using SQLite.Net.Attributes;

namespace Quavilor.ValnoRia.Notification.Data
{
    public class NotificationData
    {
        public static readonly string SharedContentsDefaultIconPath = "Assets/Notifications/icon_default.png";
        public static readonly string SharedContentsToastIconPath = "Assets/Notifications/Toast Notification_Icon_Default.png";
        public static readonly string ClipboardToastIconPath = "Assets/Notifications/Toast Notification_Icons_Clipboard.png";
        public static readonly string TextSharingDefaultIconPath = "Assets/OneUI/flowhistory/ic_flow_text.png";
        public static readonly string TextTransferDefaultIconPath = "Assets/Notifications/Toast Notification_Icons_Text.png";
        public static readonly string DeleteIconPath = "Assets/Notifications/icon_close_normal.png";

        /// <summary>
        /// GetDeferNotificationData stores these two values as AppDisplayName and Group. Records it
        /// builds can therefore be told apart from parsed phone notifications by these fields.
        /// </summary>
        public static readonly string SharedContentsFilterName = "[Received content]";
        public static readonly string SharedContentsGroupName = "Defer";

        /// <summary>
        /// The constructor always assigns a fresh Guid, so a record has a key even before
        /// GetDeferNotificationData or a caller overrides it.
        /// </summary>
        [PrimaryKey]
        public Guid UniqueID { get; set; }
        public NotificationCategory NotiCategory { get; set; }
        public string PackageName { get; set; }
        public string AppDisplayName { get; set; }
        public string Group { get; set; }
        public string Tag { get; set; }
        public bool IsRead { get; set; }
        public string IconPath { get; set; }
        public string SmallIconPath { get; set; }
        public int SmallIconBGColor { get; set; }
        public string ProfileImagePath { get; set; }
        public string ProfileImageWithIconPath { get; set; }
        public string ImagePath { get; set; }
        public string HeroImagePath { get; set; }
        public string WearableBGImagePath { get; set; }
        public string Title { get; set; }
        public string Content { get; set; }
        /// <summary>
        /// These are DateTime ticks. The factory uses local time (DateTime.Now), and the parser
        /// stage copies the phone's value. The image stage embeds this value in saved file names.
        /// </summary>
        public long Ticks { get; set; }
        public bool IsReplyEnable { get; set; }
        public string Key { get; set; }
        public string FlowKey { get; set; }
        public string RemoveKey { get; set; }
        public int Summary { get; set; }
        public bool IsVisible { get; set; }
        public int Count { get; set; }
        public bool IsMine { get; set; }
        public bool IsChat { get; set; }
        public bool IsDeleted { get; set; }
        public bool IsRemovedFromPhone { get; set; }
        public bool IsFileDeleted { get; set; }
        public string OgTitle { get; set; }
        public string OgDescription { get; set; }
        public string Url { get; set; }
        public bool IsReplyFailed { get; set; }
        public bool IsTransferFailed { get; set; }
        public bool IsTransferProgress { get; set; }

        /// <summary>
        /// Defaults to Unknown. GetDeferNotificationData sets a real state only for the Text, URL
        /// and File categories.
        /// </summary>
        [NotNull]
        public FileShareStatus FileTransferStatus { get; set; } = FileShareStatus.Unknown;
        /// <summary>
        /// Kept as a string. The factory writes ulong.ToString(), so a zero size becomes "0", which
        /// is the exact value the File branch checks to mark a canceled transfer.
        /// </summary>
        public string FileSize { get; set; }
        public string CompletedFileSize { get; set; }
        public Guid PreviousUniqueID { get; set; }
        public string ShareID { get; set; }
        public bool IsRemovedFile { get; set; }
        public string FileToken { get; set; }
        public string PhoneNumber { get; set; }
        public string MsgType { get; set; }
        public string MsgId { get; set; }
        public string Sender { get; set; }
        public bool IsMMS { get; set; }
        public string SerializedMMSDataList { get; set; }
        public bool IsSuccessGettingMessage { get; set; }
        public bool IsGhostToast { get; set; }
        public bool IsSlientToast { get; set; }
        /// <summary>
        /// Stays Unknown unless it is overwritten. Both the factory and
        /// CommonNotificationParsingElement overwrite it with GetDeviceType().
        /// </summary>
        public DeviceKind DeviceType { get; set; } = DeviceKind.Unknown;
        public string RelativeFilePath { get; set; }
        public string ReceivedFolderPath { get; set; }
        public bool IsFolderTransfer { get; set; }

        /// <summary>
        /// With the cascade options, reading, inserting or deleting a record through the SQLite
        /// extensions does the same to its FileData rows. The list stays null unless the factory is
        /// asked for a multi-file transfer or a caller assigns it.
        /// </summary>
        [OneToManyAttribute(
            CascadeOperations = CascadeOperation.CascadeRead | CascadeOperation.CascadeInsert | CascadeOperation.CascadeDelete
        )]
        public List<FileData> Files { get; set; }
        public bool NotificationAlarmSupport { get; set; }
        public bool IsAlarmOff { get; set; }
        public bool IsSnoozeEnabled { get; set; }
        public bool IsMultiFileTransfer { get; set; }

        public NotificationData()
        {
            UniqueID = Guid.NewGuid();
            IsGhostToast = false;
            IsSlientToast = false;
        }

        public static NotificationData GetDeferNotificationData
        (
            string title,
            string body,
            NotificationCategory category,
            string iconPath,
            string tag,
            Guid uniqueId,
            bool isMine = false,
            string shareId = "",
            string fileToken = "",
            ulong fileSize = 0,
            string relativeFilePath = "",
            string dropFolderPath = "",
            bool isMultiFileTransfer = false
        )
        {
            var data = new NotificationData();
            // Guid.Empty means the caller has no id yet, so the Guid generated by the constructor
            // is kept.
            if (uniqueId != Guid.Empty)
            {
                data.UniqueID = uniqueId;
            }

            data.Title = title;
            data.Content = body;
            data.Ticks = DateTime.Now.Ticks;
            data.AppDisplayName = SharedContentsFilterName;
            data.NotiCategory = category;
            data.Group = SharedContentsGroupName;
            data.IconPath = iconPath;
            data.Tag = tag;
            data.IsMine = isMine;
            // With the default size of 0 this becomes "0", which sends a File record to a canceled
            // state. For example, fileSize 1024 gives "1024", and the record starts at Connecting.
            data.FileSize = fileSize.ToString();
            data.Sender = ValnoRiaSettings.PhoneDeviceName;
            data.DeviceType = GetDeviceType();

            // Any other category keeps the Unknown default set by the property initializer.
            if (category == NotificationCategory.Text ||
                category == NotificationCategory.URL)
            {
                data.FileTransferStatus = FileShareStatus.NotFile;
            }
            else if (category == NotificationCategory.File)
            {
                // A zero-size file record marks an ended transfer: its sending or its receiving
                // was canceled. Any other size starts at Connecting.
                if (data.FileSize == "0")
                {
                    data.FileTransferStatus = isMine ?
                        FileShareStatus.SendingCanceled : FileShareStatus.ReceivingCanceled;
                }
                else
                {
                    data.FileTransferStatus = FileShareStatus.Connecting;
                }
            }

            // Only incoming files (isMine false) get a receive folder. An explicit dropFolderPath
            // wins, then FlowFolders.IncomingFolder is used. If both are empty, ReceivedFolderPath
            // stays null.
            if (category == NotificationCategory.File &&
                isMine == false)
            {
                if (!string.IsNullOrEmpty(dropFolderPath))
                {
                    data.ReceivedFolderPath = dropFolderPath;
                }
                else if (!string.IsNullOrEmpty(FlowFolders.IncomingFolder))
                {
                    data.ReceivedFolderPath = FlowFolders.IncomingFolder;
                }
            }

            // The parameters default to "". These checks leave the properties null rather than
            // empty when nothing was passed.
            if (!string.IsNullOrEmpty(shareId))
            {
                data.ShareID = shareId;
            }

            if (!string.IsNullOrEmpty(fileToken))
            {
                data.FileToken = fileToken;
            }

            if (!string.IsNullOrEmpty(relativeFilePath))
            {
                data.RelativeFilePath = relativeFilePath;
            }

            if (isMultiFileTransfer)
            {
                data.IsMultiFileTransfer = true;
                // The record was just constructed, so Files is always null here and a new empty
                // list is created for callers to fill with FileData entries.
                if (data.Files == null)
                {
                    data.Files = new List<FileData>();
                }
            }

            return data;
        }

        /// <summary>
        /// Falls back to Unknown when no device is authenticated. Otherwise it returns the
        /// authenticated device's type.
        /// </summary>
        public static DeviceKind GetDeviceType()
        {
            if (AuthenticationLocalSettings.AuthenticatedDevice == null ||
                AuthenticationLocalSettings.AuthenticatedDevice?.DeviceType == DeviceKind.Unknown)
            {
                return DeviceKind.Unknown;
            }

            return AuthenticationLocalSettings.AuthenticatedDevice.DeviceType;
        } 

        /// <summary>
        /// MemberwiseClone copies field by field. The copy shares the same Files list object and
        /// keeps the same UniqueID, so saving it writes to the same primary key.
        /// </summary>
        public NotificationData SwallowCopy() =>
            (NotificationData) MemberwiseClone();
    }
}
