/*
 * Runs as the second parsing stage and turns the contract's images into PNG files in
 * FlowFolders.LocalFolder. It stores only the bare file names on the record. The order of steps
 * matters: icon, attached image and profile image come first. The small icon may then fill an
 * empty IconPath. Finally, profile and icon are merged only when both a profile image and a small
 * icon exist. File names embed data.Ticks, so this stage needs the common stage to run before it.
 */
using Quavilor.Media.Imaging;
using Quavilor.ValnoRia.Notification.Configuration;
using Quavilor.ValnoRia.Notification.Data;
using Quavilor.ValnoRia.Notification.DataContracts;
using Quavilor.Storage;
using System;
using System.Drawing;
using System.Linq;

namespace Quavilor.ValnoRia.Notification.DataConverter.Parser.Notification
{
    public class ImageNotificationParsingElement : NotificationParsingElement
    {
        public ImageNotificationParsingElement(NotificationDataContract source) :
            base(source)
        {
        }

        public override NotificationData Parse()
        {
            if (data == null)
            {
                return null;
            }

            data.SmallIconBGColor = source.NotificationColor;

            SetIconPath();
            SetImagePath();
            SetProfileImagePath();
            SetSmallIconPath();
            CombineImageIfPossible();

            return data;
        }

        void SetIconPath()
        {
            // A hash code of 0 means the phone sent no such image, and the property is left unset.
            // The same rule holds for the other three images.
            if (source.IconHashCode != 0)
            {
                data.IconPath = GetImageFile(source.Icon, source.IconHashCode);
            }
        }

        void SetImagePath()
        {
            if (source.AttachImageHashCode != 0)
            {
                data.ImagePath = GetImageFile(source.AttachImage, source.AttachImageHashCode);
            }
        }

        void SetProfileImagePath()
        {
            if (source.LargeIconHashCode != 0)
            {
                data.ProfileImagePath = GetImageFile(source.LargeIcon, source.LargeIconHashCode);
            }
        }

        void SetSmallIconPath()
        {
            if (source.SmallIconHashCode != 0)
            {
                var smallIconPath = GetImageFile(source.SmallIcon, source.SmallIconHashCode);

                data.SmallIconPath = smallIconPath;
                // The small icon stands in for the main icon only when no main icon was saved
                // above.
                if (string.IsNullOrEmpty(data.IconPath))
                {
                    data.IconPath = GetIconPathIfEmpty(data);
                }
            }
        }

        void CombineImageIfPossible()
        {
            if (!string.IsNullOrEmpty(data.ProfileImagePath)
                && !string.IsNullOrEmpty(data.SmallIconPath))
            {
                // The merged file name cuts the small icon name at its first '.' and appends
                // "_m.png". For example, "noti_42_900.png" becomes "noti_42_900_m.png".
                data.ProfileImageWithIconPath = data.SmallIconPath.Substring(0, data.SmallIconPath.IndexOf(".")) + "_m.png";
                ImageUtility.CombineProfileAndIcon
                (
                    FlowFolders.LocalFolder,
                    data.IconPath,
                    data.ProfileImagePath,
                    data.ProfileImageWithIconPath
                );
            }
        }

        string GetImageFile(string imageString, int imageHashCode)
        {
            // The file name combines the hash and the ticks. For example, hash 42 and ticks 900
            // give "noti_42_900.png". This name is returned whether or not a file is written
            // below.
            var fileName = $"noti_{imageHashCode}_{data.Ticks}.png";
            if (!string.IsNullOrEmpty(imageString))
            {
                // The image arrives base64-encoded and is decoded to bytes before it is saved
                // under the local folder.
                ImageUtility.SaveImageFile(Convert.FromBase64String(imageString), $"{FlowFolders.LocalFolder}\\{fileName}");
                return fileName;
            }

            // With no image data, an earlier saved file whose name contains the hash is copied to
            // the new name. If no file matches, nothing is written, but the name is still
            // returned.
            var filePaths = FileManager.GetFilesContainKeyword(FlowFolders.LocalFolder, imageHashCode.ToString());
            if (filePaths?.Count > 0)
            {
                FileManager.CopyFile(filePaths.FirstOrDefault(), $"{FlowFolders.LocalFolder}\\{fileName}", false);
            }
            return fileName;
        }

        string GetIconPathIfEmpty(NotificationData notiData)
        {
            // When a profile image exists, the small icon is used as it is, because it is combined
            // with the profile picture later.
            if (!string.IsNullOrEmpty(notiData.ProfileImagePath))
            {
                return notiData.SmallIconPath;
            }

            // Otherwise the small icon is drawn in the center of a circle filled with
            // SmallIconBGColor and saved with a "_c.png" suffix in place of the extension.
            var iconPath = notiData.SmallIconPath.Substring
            (
                0,
                notiData.SmallIconPath.IndexOf(".")
            ) + "_c.png";

            // Color.FromArgb(int) reads the stored int as a 32-bit ARGB value. If the combination
            // reports failure, the plain small icon is used instead.
            if (ImageUtility.CombineIconInCenterOfCircle(FlowFolders.LocalFolder, notiData.SmallIconPath, Color.FromArgb(notiData.SmallIconBGColor), iconPath) == true)
            {
                return iconPath;
            }
            else
            {
                return notiData.SmallIconPath;
            }
        }
    }
}
