/*
 * Takes clipboard content received from the connected device, stages its files, and puts it on the
 * local clipboard. ProcessReceiveClipboardData turns the sync contract into a receiving
 * ClipboardData, creates an empty local file under LocalFolder\clipboard for each incoming file,
 * and queues the item alongside outgoing ones. When the queue reaches it, ReceiveClipboard raises
 * a Deregister request to ClipboardChangedEventRequested subscribers or starts a socket file
 * receive. SetClipboardData builds a DataObject for the item's type and writes it through the
 * Windows Forms clipboard with retries. It stores what it wrote in previousClipboardString, then
 * shows a toast and logs analytics.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Imaging;
using Quavilor.Foundation.Diagnostics;
using Quavilor.ValnoRia.Analytics;
using Quavilor.ValnoRia.Analytics.Events.NonUI;
using Quavilor.ValnoRia.Notification.Configuration;
using Quavilor.ValnoRia.Notification.DataContracts;
using Quavilor.ValnoRia.Notification.Data;
using Quavilor.ValnoRia.Notification.Toast;
using Quavilor.ValnoRia.Settings.Authentication;
using Quavilor.Storage;
using Quavilor.Toast;
using DataFormat = System.Windows.DataFormat;
using DataFormats = System.Windows.DataFormats;
using DataObject = System.Windows.DataObject;
using DurationOption = Quavilor.Toast.DurationOption;
using Image = System.Drawing.Image;
using ToastNotificationManager = Windows.UI.Notifications.ToastNotificationManager;

namespace Quavilor.ValnoRia.Notification.Managers
{
    public partial class ClipboardManager
    {
        /// <summary>
        /// Passed to Clipboard.SetDataObject as the retry count and the milliseconds between tries.
        /// </summary>
        private readonly int ClipboardRetryTimes = 10;
        private readonly int ClipboardRetryDelay = 100;

        public async Task ProcessReceiveClipboardData(ClipboardSyncDataContract clipboardSyncData)
        {
            LogManager.Instance.Write("(+)");

            // A text contract with IsSync false is not queued. It stops the clipboard with status
            // Failed and needWiFiDirectDeinitialize true.
            if (clipboardSyncData.Type == (byte)ClipboardType.Text && clipboardSyncData.IsSync == false)
            {
                await WaitAndStopClipboard(true, ClipboardStatus.Failed);
            }
            else
            {
                var clipboardData = ClipboardData.CreateForReceiving(clipboardSyncData);

                // Without a file list the item goes straight to the queue; otherwise local names
                // are created first.
                if (clipboardSyncData.FileList == null)
                {
                    await ProcessClipboardData(clipboardData);
                }
                else
                {
                    await ProcessReceiveClipboardDataWithFileData(clipboardSyncData, clipboardData);
                }
            }
        }

        /// <summary>
        /// Rewrites each incoming FileName in place to the local name GetClipboardFileName created.
        /// GetHtmlResultStringWithFileInfo and GetImageDataObject later combine that name with the
        /// clipboard folder.
        /// </summary>
        private async Task ProcessReceiveClipboardDataWithFileData(ClipboardSyncDataContract clipboardSyncData, ClipboardData clipboardData)
        {
            foreach (var file in clipboardSyncData.FileList)
            {
                var fileName = file.FileName;
                file.FileName = GetClipboardFileName(fileName);
            }

            clipboardData.FileList = clipboardSyncData.FileList;

            await ProcessClipboardData(clipboardData);
        }

        /// <summary>
        /// Keeps only the last path segment, creates an empty file at the path
        /// FileManager.GetFilePathWithoutDuplication returns for it, and returns that file's name.
        /// If creation throws, for example on characters not allowed in a path, a ticks-based name
        /// with the same extension is tried. If that also fails, the stripped name comes back
        /// unchanged.
        /// </summary>
        private string GetClipboardFileName(string fileName)
        {
            LogManager.Instance.Write("File Name : " + fileName);

            fileName = GetLastPathSegment(fileName);

            var returnFileName = string.Empty;

            var clipboardFolderPath = FlowFolders.LocalFolder + @"\" + ClipboardName;
            try
            {
                LogManager.Instance.Write("Receive File Name : " + fileName);

                fileName = CreateFileAndGetName(GetClipboardFilePath(clipboardFolderPath, fileName));
            }
            catch (Exception e)
            {
                LogManager.Instance.Write("Wrong file name!!! Exception : " + e.Message);

                fileName = GetClipboardSecondaryFileName(fileName, clipboardFolderPath);
            }

            if (!string.IsNullOrEmpty(returnFileName))
            {
                LogManager.Instance.Write("Real File Name : " + fileName);
            }
            else
            {
                LogManager.Instance.Write("Real File Name(2) : " + fileName);
            }

            return fileName;
        }

        private static string GetLastPathSegment(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
                return fileName;

            var index = fileName.LastIndexOfAny(new[] { '\\', '/', ':' });
            return index < 0 ? fileName : fileName.Substring(index + 1);
        }

        private string GetClipboardSecondaryFileName(string fileName, string clipboardFolderPath)
        {
            try
            {
                // Example: "photo.jpg" becomes "<ticks>.jpg". A name with no dot keeps its whole
                // text as the extension, so "notes" becomes "<ticks>.notes".
                var name = DateTime.Now.Ticks + "." + fileName.Split('.').Last();
                fileName = CreateFileAndGetName(GetClipboardFilePath(clipboardFolderPath, name));
            }
            catch (Exception e)
            {
                LogManager.Instance.Write("Wrong file name!!! (Ticks) Exception : " + e.Message);
            }

            return fileName;
        }

        private string CreateFileAndGetName(string filePath)
        {
            // Creates the file, or truncates an existing one, and closes it at once, leaving an
            // empty file with that name on disk.
            using (FileStream fs = new FileStream(filePath, FileMode.Create)) { }
            return global::System.IO.Path.GetFileName(filePath);
        }

        private string GetClipboardFilePath(string clipboardFolderPath, string fileName)
        {
            return FileManager.GetFilePathWithoutDuplication(global::System.IO.Path.Combine(clipboardFolderPath, fileName), false);
        }

        /// <summary>
        /// Runs when the queue reaches a received item. Text, and HTML with an empty file list, go
        /// to ClipboardChangedEventRequested subscribers as a Deregister request; nothing is
        /// written to the clipboard here. HTML otherwise, and images with files, start a socket
        /// receive first, and the Completed handler raises the same request after the files arrive.
        /// Unknown types do nothing.
        /// </summary>
        public async Task ReceiveClipboard(ClipboardData clipboardData)
        {
            LogManager.Instance.Write("In");

            switch ((ClipboardType)clipboardData.Type)
            {
                case ClipboardType.Text:
                    ReceiveTextClipboard(clipboardData);
                    break;

                case ClipboardType.HTML:
                    await ReceiveHtmlClipboard(clipboardData);
                    break;

                case ClipboardType.Image:
                    await ReceiveImageClipboard(clipboardData);
                    break;

                default:
                    break;
            }

            LogManager.Instance.Write("Out");
        }

        private void ReceiveTextClipboard(ClipboardData clipboardData)
        {
            if (string.IsNullOrEmpty(clipboardData.ClipboardString))
                return;

            DeregisterClipboardChangedEvent(clipboardData);
        }

        private async Task ReceiveHtmlClipboard(ClipboardData clipboardData)
        {
            if (string.IsNullOrEmpty(clipboardData.ClipboardString))
                return;

            // An empty list means the HTML references no transferred files, so it is handed on at
            // once.
            if (clipboardData.FileList?.Count <= 0)
            {
                DeregisterClipboardChangedEvent(clipboardData);
                return;
            }

            await ReadyFileTransfer(clipboardData);
        }

        private async Task ReceiveImageClipboard(ClipboardData clipboardData)
        {
            if (clipboardData.FileList?.Count <= 0)
                return;

            await ReadyFileTransfer(clipboardData);
        }

        /// <summary>
        /// Builds the DataObject for the item's type and writes it. A null DataObject, from empty
        /// text or HTML, a null image list or an unknown type, ends the call with nothing written.
        /// The finally block runs on every path, including the early return and any exception, so a
        /// Register request always follows.
        /// </summary>
        private async Task SetClipboardData(ClipboardData clipboardData)
        {
            LogManager.Instance.Write($"In (Type : {(ClipboardType)clipboardData.Type})");

            DataObject dataObject = null;

            try
            {
                switch ((ClipboardType)clipboardData.Type)
                {
                    case ClipboardType.Text:
                        dataObject = GetTextDataObject(clipboardData);
                        break;

                    case ClipboardType.HTML:
                        dataObject = GetHtmlDataObject(clipboardData);
                        break;

                    case ClipboardType.Image:
                        dataObject = GetImageDataObject(clipboardData);
                        break;

                    default:
                        break;
                }

                if (dataObject == null)
                    return;

                // The toast and analytics come only after a successful write.
                // SetClipboardDataObject returns false when the Windows Forms call still throws
                // after its own retries.
                if (SetClipboardDataObject(dataObject))
                {
                    await ReportClipboardReceived();
                }

            }
            catch (Exception e)
            {
                LogManager.Instance.Write("Exception : " + e.Message);
            }
            finally
            {
                RegisterClipboardChangedEvent();

                LogManager.Instance.Write("Out");
            }
        }

        private DataObject GetTextDataObject(ClipboardData clipboardData)
        {
            if (string.IsNullOrEmpty(clipboardData.ClipboardString))
                return null;

            // Stored so that when GetTextClipboardData reads this write back, IsDuplicatedString
            // sees the same string and nothing is sent back.
            previousClipboardString = clipboardData.ClipboardString;

            return new DataObject(DataFormats.UnicodeText, clipboardData.ClipboardString, true);
        }

        /// <summary>
        /// Writes the HTML in two formats: HTML clipboard format from
        /// HtmlFormatHelper.CreateHtmlFormat, and Unicode text with tags stripped and entities
        /// decoded, for targets that paste only text.
        /// </summary>
        private DataObject GetHtmlDataObject(ClipboardData clipboardData)
        {
            if (string.IsNullOrEmpty(clipboardData.ClipboardString))
                return null;

            string resultString = GetHtmlResultString(clipboardData);
            string htmlFormat = Windows.ApplicationModel.DataTransfer.HtmlFormatHelper.CreateHtmlFormat(resultString);

            DataObject dataObject = new DataObject();
            dataObject.SetData(DataFormats.Html, htmlFormat);
            dataObject.SetData(DataFormats.UnicodeText, GetHtmlDecodedText(resultString));

            LogManager.Instance.Write("htmlstring(HTML) : " + htmlFormat);

            // The formatted HTML is stored because that is what GetHtmlClipboardData reads back
            // and compares.
            previousClipboardString = htmlFormat;

            return dataObject;
        }

        private string GetHtmlResultString(ClipboardData clipboardData)
        {
            if (clipboardData.FileList != null)
                return GetHtmlResultStringWithFileInfo(clipboardData);

            return clipboardData.ClipboardString;
        }

        private string GetHtmlResultStringWithFileInfo(ClipboardData clipboardData)
        {
            if (clipboardData.FileList.Count <= 0)
                return clipboardData.ClipboardString;

            var clipboardFolderPath = global::System.IO.Path.Combine(FlowFolders.LocalFolder, ClipboardName);

            int i = 0;

            var splitString = clipboardData.ClipboardString.Split('<').ToList();

            for (int j = 0; j < splitString.Count(); j++)
            {
                if (i >= clipboardData.FileList.Count)
                    break;

                if (ContainsImageTag(splitString[j]))
                {
                    var attributeValue = GetAttributeValue(splitString[j], GetImageSourceAttribute(splitString[j]));
                    if (!string.IsNullOrEmpty(attributeValue))
                    {
                        // Replace swaps every occurrence of the source value, but only within this
                        // one piece.
                        splitString[j] = splitString[j].Replace(attributeValue, GetHtmlFilePathForReplace(clipboardData.FileList[i], clipboardFolderPath));
                        i++;
                    }
                }
            }

            // Joining with '<' restores the separators the split removed.
            if (i > 0)
                return string.Join("<", splitString.ToArray());

            return clipboardData.ClipboardString;
        }

        private string GetHtmlFilePathForReplace(FileDataContract fileData, string clipboardFolderPath)
        {
            return FileProtocolWithSlash + global::System.IO.Path.Combine(clipboardFolderPath, fileData.FileName).Replace("\\", "/");
        }

        private string GetHtmlDecodedText(string resultString)
        {
            return WebUtility.HtmlDecode(GetHtmlPlainText(resultString));
        }

        private string GetHtmlPlainText(string resultString)
        {
            // The lazy pattern removes one tag at a time. Example: "<b>a &amp; b</b>" gives "a
            // &amp; b", which GetHtmlDecodedText turns into "a & b".
            return Regex.Replace(resultString, @"<(.|\n)*?>", "");
        }

        /// <summary>
        /// With several files, the first image is set in the System.Drawing.Image format and an
        /// HTML block lists every file. With one file only the image is set, and
        /// previousClipboardString is cleared, since image reads are never checked for duplicates.
        /// A null list gives no DataObject.
        /// </summary>
        private DataObject GetImageDataObject(ClipboardData clipboardData)
        {
            if (clipboardData.FileList == null)
                return null;

            var clipboardFolderPath = global::System.IO.Path.Combine(FlowFolders.LocalFolder, ClipboardName);

            DataObject dataObject = new DataObject();

            if (clipboardData.FileList.Count > 1)
            {
                string htmlFormat =
                    Windows.ApplicationModel.DataTransfer.HtmlFormatHelper.CreateHtmlFormat(
                        SetMultipleImageDataInDataObjectAndGetHtmlFragment(clipboardData, clipboardFolderPath, dataObject));

                dataObject.SetData(DataFormats.Html, htmlFormat);

                LogManager.Instance.Write("htmlstring(Image) : " + htmlFormat);

                previousClipboardString = htmlFormat;

                return dataObject;
            }

            var fileData = clipboardData.FileList.FirstOrDefault();
            if (fileData != null)
            {
                SetSingleImageDataInDataObject(clipboardFolderPath, dataObject, fileData);

                previousClipboardString = "";
            }

            return dataObject;
        }

        private string SetMultipleImageDataInDataObjectAndGetHtmlFragment(ClipboardData clipboardData, string clipboardFolderPath, DataObject dataObject)
        {
            string resultString = "";

            foreach (var file in clipboardData.FileList)
            {
                var fileName = global::System.IO.Path.Combine(clipboardFolderPath, file.FileName);
                LogManager.Instance.Write(fileName ?? "");

                // Only the first file is set as image data; every file still gets a tag in the
                // HTML.
                if (clipboardData.FileList.IndexOf(file) == 0)
                {
                    SetImageInDataObject(fileName, dataObject);
                }

                var source = fileName.Replace("\\", "/");
                resultString += "<IMG SRC=" + "\"" + FileProtocolWithSlash + source + "\"" + @" />";
            }

            return resultString;
        }

        private void SetSingleImageDataInDataObject(string clipboardFolderPath, DataObject dataObject, FileDataContract imageFile)
        {
            var imageFilePath = global::System.IO.Path.Combine(clipboardFolderPath, imageFile.FileName);
            LogManager.Instance.Write(imageFilePath ?? "");

            dataObject.SetImage(new BitmapImage(new Uri(imageFilePath)));
        }

        private void SetImageInDataObject(string imageFilePath, DataObject dataObject)
        {
            Image image = Image.FromFile(imageFilePath);

            // The format name is the full type name of System.Drawing.Image.
            DataFormat format = DataFormats.GetDataFormat(typeof(Image).FullName);

            dataObject.SetData(format.Name, image);
        }

        private bool SetClipboardDataObject(DataObject dataObject)
        {
            try
            {
                LogManager.Instance.Write("(+)");

                // The Windows Forms overload copies the data so it stays on the clipboard (true),
                // and retries ClipboardRetryTimes times, ClipboardRetryDelay ms apart, before
                // throwing.
                global::System.Windows.Forms.Clipboard.SetDataObject(dataObject, true, ClipboardRetryTimes, ClipboardRetryDelay);
            }
            catch (Exception e)
            {
                LogManager.Instance.Write("Exception : " + e.Message);
                LogManager.Instance.Write(e.StackTrace ?? "");
                return false;
            }

            return true;
        }

        private async Task ReportClipboardReceived()
        {
            await ShowClipboardToast();

            ValnoRiaAnalytics.Log(
                new ClipboardReceivedEventLog()
                    .AddConnectionType((int)AuthenticationLocalSettings.AuthenticatedDevice.DeviceType));
        }


        /// <summary>
        /// Skipped when clipboard toasts are blocked in settings. The toast task is not awaited, so
        /// this returns right after showing the toast.
        /// </summary>
        private async Task ShowClipboardToast()
        {
            if (!NotificationLocalSettings.IsBlockClipboardToast)
            {
                LogManager.Instance.Write("(+)");

                var group = ClipboardName;
                // A new GUID per toast, so the removal three seconds later under the "clipboard"
                // group takes only this toast out of history. A failed removal is only logged.
                var tag = Guid.NewGuid().ToString();
                ShowToastNotification.ShowToast(BuildClipboardToastXml(), group, tag);

                Task.Run(async () =>
                {
                    await Task.Delay(3000);

                    try
                    {
                        ToastNotificationManager.History.Remove(tag, group);
                        LogManager.Instance.Write("Clipboard Toast Removed");
                    }
                    catch (Exception e)
                    {
                        LogManager.Instance.Write($"Exception : {e.Message}");
                        LogManager.Instance.Write(e.StackTrace);
                    }
                });
            }
            else
            {
                LogManager.Instance.Write("Clipboard Toast is Blocked");
            }
        }

        /// <summary>
        /// Clicking the toast launches the app in the foreground with Category=Clipboard. Its
        /// single action carries Category=Clipboard;Action=Block.
        /// </summary>
        private string BuildClipboardToastXml()
        {
            var resContainer = Windows.ApplicationModel.Resources.ResourceLoader.GetForViewIndependentUse();

            ToastData toastData = new ToastData();

            toastData.Duration = default(DurationOption);
            toastData.LaunchType = ActivationTypeOption.Foreground;
            toastData.LaunchArgs = "Category=Clipboard";

            toastData.TitleText = resContainer.GetString("DisplayName");
            toastData.BodyStrings.Add(GetClipboardToastBodyText(resContainer));

            ToastAction action = new ToastAction();
            action.Content = resContainer.GetString("VALNORIA_BLOCK_NOTIFICATIONS");

            // The block action runs in the background when a reply task is available, otherwise in
            // the foreground.
            if (ToastReply.IsReplyTaskAvailable())
                action.ActionType = ActivationTypeOption.Background;
            else
                action.ActionType = ActivationTypeOption.Foreground;

            action.ActionArgs = toastData.LaunchArgs + ";Action=Block";

            toastData.Actions.Add(action);

            ToastImage avatarImage = new ToastImage
            {
                Placement = default(PlacementOption),
                Source = NotificationData.ClipboardToastIconPath
            };

            toastData.Images.Add(avatarImage);

            return toastData.GetToastXmlString();
        }

        /// <summary>
        /// Names the source device when its name is known, using the VALNORIA_COPIED_FROM_PS
        /// format; otherwise it uses the plain copied-to-clipboard text.
        /// </summary>
        private string GetClipboardToastBodyText(Windows.ApplicationModel.Resources.ResourceLoader resContainer)
        {
            if (resContainer == null)
                return string.Empty;

            var sourceDeviceName = AuthenticationLocalSettings.GetAuthenticatedCompanionDeviceName();

            if (!string.IsNullOrEmpty(sourceDeviceName) && sourceDeviceName.Length > 0)
                return string.Format(resContainer.GetString("VALNORIA_COPIED_FROM_PS"), sourceDeviceName);

            return resContainer.GetString("VALNORIA_COPIED_TO_CLIPBOARD");
        }
    }
}
