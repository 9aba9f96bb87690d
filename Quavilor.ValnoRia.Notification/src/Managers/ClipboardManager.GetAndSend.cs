/*
 * Reads the local clipboard and sends its content to the connected device. GetClipboardData takes
 * the first format present, in the order bitmap, HTML, Unicode text, plain text. It builds a
 * sending ClipboardData and raises DataReturned, whose handler puts the item on the shared queue.
 * Text and HTML that repeat the last string are dropped. Bitmaps are saved as PNG files under the
 * local clipboard folder, and HTML is scanned for images from local files, so both can carry a
 * file list. SendClipboard, run later by the queue, sends a sync command. When files are attached
 * it starts a socket transfer and returns false, so the queue waits for that transfer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Imaging;
using Quavilor.Foundation.Diagnostics;
using Quavilor.Media.Imaging;
using Quavilor.ValnoRia.Analytics;
using Quavilor.ValnoRia.Analytics.Events.NonUI;
using Quavilor.ValnoRia.Notification.Configuration;
using Quavilor.ValnoRia.Notification.Data;
using Quavilor.ValnoRia.Notification.DataContracts;
using Quavilor.ValnoRia.Notification.Sender;
using Quavilor.ValnoRia.Settings.Authentication;
using Quavilor.Storage;
using Quavilor.Interop;
using DataFormats = System.Windows.DataFormats;

namespace Quavilor.ValnoRia.Notification.Managers
{
    public partial class ClipboardManager
    {
        /// <summary>
        /// Matched as plain substrings, with no HTML parsing. Lower and upper case are the only
        /// image-tag spellings checked.
        /// </summary>
        private const string LowerCaseImageTag = "img";
        private const string UpperCaseImageTag = "IMG";
        private const string SrcAttribute = "src=";
        private const string AbsSrcAttribute = "abs:src=";
        private const string HttpAttribute = "http";
        private const string HttpsAttribute = "https";
        private const string FileAttribute = "file";
        private const string FileProtocolWithSlash = "file:///";

        /// <summary>
        /// At most 10 clipboard reads, 100 ms apart, per value read.
        /// </summary>
        private const int GetClipboardRetryCount = 10;
        private const int GetClipboardDelay = 100;

        /// <summary>
        /// Backing field for the public ClipboardStatus. The queue is held by
        /// _internalClipboardStatus, which is set separately.
        /// </summary>
        private ClipboardStatus clipboardStatus;

        private bool isClipboardTurningOn;
        private bool isClipboardOn;

        private const string ClipboardName = "clipboard";

        private ClipboardData currentClipboardData;
        private ClipboardStatus _internalClipboardStatus;

        /// <summary>
        /// Last string read or written, compared by IsDuplicatedString. Empty means there is
        /// nothing to compare against.
        /// </summary>
        private string previousClipboardString = "";

        private event EventHandler<ClipboardData> DataReturned;

        /// <summary>
        /// Removing before adding keeps a single handler even when a start runs twice.
        /// </summary>
        private void RegisterDataReturnedEvent()
        {
            DeregisterDataReturnedEvent();
            DataReturned += ClipboardManager_DataReturned;
        }

        private void DeregisterDataReturnedEvent()
        {
            DataReturned -= ClipboardManager_DataReturned;
        }

        /// <summary>
        /// Task.Run moves queue work off the clipboard-reading thread, so GetClipboardData returns
        /// without waiting for the item to be queued or sent.
        /// </summary>
        private async void ClipboardManager_DataReturned(object sender, ClipboardData clipboardData)
        {
            Task.Run(() =>
            {
                LogManager.Instance.Write("(+)");

                ProcessClipboardData(clipboardData);
            });
        }

        /// <summary>
        /// Runs on the STA thread made by StartSTATask. An exception while probing formats is
        /// logged, and the read ends with nothing raised.
        /// </summary>
        private async Task GetClipboardData()
        {
            LogManager.Instance.Write("In");

            try
            {
                IDataObject dataObject = global::System.Windows.Clipboard.GetDataObject(); 


                // Only the first format present in this order is used, so content copied with both
                // HTML and text goes out as HTML.
                if (dataObject.GetDataPresent(global::System.Windows.DataFormats.Bitmap))
                {
                    GetBitmapClipboardData(dataObject);
                }
                else if (dataObject.GetDataPresent(global::System.Windows.DataFormats.Html))
                {
                    GetHtmlClipboardData(dataObject);
                }
                else if (dataObject.GetDataPresent(global::System.Windows.DataFormats.UnicodeText))
                {
                    GetUnicodeTextClipboardData(dataObject);
                }
                else if (dataObject.GetDataPresent(global::System.Windows.DataFormats.Text))
                {
                    GetNormalTextClipboardData(dataObject);
                }
            }
            catch (Exception e)
            {
                LogManager.Instance.Write("Exception : " + e.Message);
            }
            finally
            {
                LogManager.Instance.Write("Out");
            }
        }

        private void GetHtmlClipboardData(IDataObject dataObject)
        {
            LogManager.Instance.Write("(+)");

            try
            {
                // string.Empty comes back only if every attempt throws. A format that reads as
                // null gives null.
                string clipboardHtml = TryGetClipboardData(dataObject, global::System.Windows.DataFormats.Html);
                ClipboardData clipboardData = ClipboardData.CreateForSending(ClipboardType.HTML, clipboardHtml);

                LogManager.Instance.Write(clipboardHtml);

                List<FileDataContract> htmlFileList = GetHtmlLocalFileList(clipboardHtml);

                // Only HTML that is not a duplicate is raised. A null list from the scan leaves
                // FileList as CreateForSending set it.
                if (IsDuplicatedString((clipboardData.ClipboardString)) == false)
                {
                    if (htmlFileList != null)
                        clipboardData.FileList = htmlFileList;

                    DataReturned?.Invoke(this, clipboardData);
                }
            }
            catch (Exception e)
            {
                LogManager.Instance.Write("Exception : " + e.Message);
            }
        }

        /// <summary>
        /// Splits on '&lt;' so each piece starts with one tag's text. For each piece holding an
        /// image tag, it reads src, or abs:src when present, and sorts the value. http sources are
        /// only counted and stay in the HTML. Sources starting with "file" become FileDataContract
        /// entries. A source whose entry throws is logged and skipped. Returns null, not an empty
        /// list, when no local file was found.
        /// </summary>
        private List<FileDataContract> GetHtmlLocalFileList(string html)
        {
            int httpCount = 0;
            int localFileCount =  0;

            List<FileDataContract> localFileList = null;

            List<string> splitString = html.Split('<').ToList();
            for (int i = 0; i < splitString.Count(); i++)
            {
                if (ContainsImageTag(splitString[i]))
                {
                    var attributeValue = GetAttributeValue(splitString[i], GetImageSourceAttribute(splitString[i]));
                    if (string.IsNullOrEmpty(attributeValue))
                        continue;

                    if (StartsWithHttp(attributeValue))
                    {
                        httpCount++;
                    }
                    else if (attributeValue.StartsWith(FileAttribute))
                    {
                        try
                        {
                            var path = GetFilePathFromClipboardFilePath(attributeValue);

                            LogManager.Instance.Write(path);

                            if (localFileList == null)
                                localFileList = new List<FileDataContract>();

                            localFileList.Add(GetLocalFileData(path));
                            localFileCount++;
                        }
                        catch (Exception e)
                        {
                            LogManager.Instance.Write("Failed to add a file - Exception : " + e.Message);
                            LogManager.Instance.Write(e.StackTrace);
                        }
                    }
                }
            }

            LogManager.Instance.Write($"Html - Http Count : {httpCount}, Local File Count : {localFileCount}");

            return localFileList;
        }

        private bool ContainsImageTag(string target)
        {
            return target.Contains(LowerCaseImageTag) || target.Contains(UpperCaseImageTag);
        }

        /// <summary>
        /// abs:src= wins when it appears anywhere in the piece; otherwise src= is searched.
        /// </summary>
        private string GetImageSourceAttribute(string target)
        {
            return target.Contains(AbsSrcAttribute) == false ? SrcAttribute : AbsSrcAttribute;
        }

        private bool StartsWithHttp(string target)
        {
            return target.StartsWith(HttpAttribute) || target.StartsWith(HttpsAttribute);
        }

        private string GetFilePathFromClipboardFilePath(string attributeValue)
        {
            return Uri.UnescapeDataString(attributeValue).Replace(FileProtocolWithSlash, "");
        }

        /// <summary>
        /// FileName defaults to the last segment of filePath; GetSendingFileList passes its own
        /// name instead.
        /// </summary>
        private FileDataContract GetLocalFileData(string filePath, string fileName = "")
        {
            FileDataContract file = new FileDataContract
            {
                FilePath = filePath,
                FileSize = FileManager.GetFileSize(filePath)
            };

            file.FileName = string.IsNullOrEmpty(fileName) ? global::System.IO.Path.GetFileName(filePath) : fileName;

            file.GenerateIvString();

            return file;
        }

        private void GetUnicodeTextClipboardData(IDataObject dataObject)
        {
            LogManager.Instance.Write("(+)");

            GetTextClipboardData(TryGetClipboardData(dataObject, DataFormats.UnicodeText));
        }

        private void GetNormalTextClipboardData(IDataObject dataObject)
        {
            LogManager.Instance.Write("(+)");

            GetTextClipboardData(TryGetClipboardData(dataObject, DataFormats.Text));
        }

        private void GetTextClipboardData(string text)
        {
            try
            {
                ClipboardData clipboardData = ClipboardData.CreateForSending(ClipboardType.Text, text);

                if (IsDuplicatedString((clipboardData.ClipboardString)) == false)
                {
                    DataReturned?.Invoke(this, clipboardData);
                }

            }
            catch (Exception e)
            {
                LogManager.Instance.Write("Exception : " + e.Message);
            }
        }

        private void GetBitmapClipboardData(IDataObject dataObject)
        {
            LogManager.Instance.Write("(+)");

            // DIB is tried first when offered. GetBitmapFrame falls back to Clipboard.GetImage
            // when the DIB path yields nothing.
            var bitmapFrame = GetBitmapFrame((dataObject.GetDataPresent(global::System.Windows.DataFormats.Dib)));
            if (bitmapFrame == null)
                return;

            var sendingFileList = GetSendingFileList(bitmapFrame);

            // Images skip IsDuplicatedString. Their ClipboardString is the first file entry's hash
            // code as a string, or null when the list is empty.
            ClipboardData clipboardData =
                ClipboardData.CreateForSending(ClipboardType.Image,
                    sendingFileList.FirstOrDefault()?.GetHashCode().ToString(), sendingFileList);

            DataReturned?.Invoke(this, clipboardData);
        }

        /// <summary>
        /// Encodes the frame as PNG into LocalFolder\clipboard under a name like
        /// Clipboard_&lt;ticks&gt;.png, and returns a one-entry list for that file. A failed save
        /// is logged, and the entry is still built from whatever filePath holds at that point.
        /// </summary>
        private List<FileDataContract> GetSendingFileList(BitmapFrame bitmapFrame)
        {
            LogManager.Instance.Write("(+)");

            var clipboardFolderPath = FlowFolders.LocalFolder + @"\" + ClipboardName;
            string fileName = $"Clipboard_{DateTime.Now.Ticks}.png";

            string filePath = string.Empty;
            try
            {
                PngBitmapEncoder encoder = new PngBitmapEncoder();
                encoder.Frames.Add(bitmapFrame);
                
                try
                {
                    filePath = global::System.IO.Path.Combine(clipboardFolderPath, fileName);
                    fileName = global::System.IO.Path.GetFileName(filePath);

                    using (FileStream stream = new FileStream(filePath, FileMode.Create))
                        encoder.Save(stream);
                    
                    LogManager.Instance.Write("Receive File Name : " + fileName);
                }
                catch (Exception e)
                {
                    LogManager.Instance.Write("Wrong file name!!! Exception : " + e.Message);
                }
            }
            catch (Exception e)
            {
                LogManager.Instance.Write("Exception : " + e.Message);
            }

            var imageFileList = new List<FileDataContract>();
            var imageFile = GetLocalFileData(filePath, fileName);

            imageFileList.Add(imageFile);

            return imageFileList;
        }

        /// <summary>
        /// Returns true only when the string equals the stored one and the stored one is not empty;
        /// otherwise it stores the new string and returns false. Example: copying "abc" twice sends
        /// it once. The first copy after a start always passes, because OnStart and Reset clear the
        /// stored string. The SetClipboardData paths also store what they write, so the change
        /// caused by their own write is not sent back.
        /// </summary>
        private bool IsDuplicatedString(string clipboardString)
        {
            if (string.IsNullOrEmpty(previousClipboardString) == false &&
                previousClipboardString == clipboardString)
            {
                LogManager.Instance.Write("Get Same Clipboard String.");
                return true;
            }

            previousClipboardString = clipboardString;
            return false;
        }

        /// <summary>
        /// DIB result first when available, then Clipboard.GetImage. Null when both give nothing.
        /// </summary>
        private BitmapFrame GetBitmapFrame(bool isAvailableDib)
        {
            BitmapFrame bitmapFrame = null;

            if (isAvailableDib)
            {
                bitmapFrame = GetBitmapFrameFromDeviceIndependentBitmap();
            }

            if (bitmapFrame == null)
            {
                bitmapFrame = GetBitmapFrameUsingGetImage();
            }

            return bitmapFrame;
        }

        /// <summary>
        /// Turns the clipboard DIB, which starts with its BITMAPINFOHEADER and has no file header,
        /// into a full BMP stream by putting a built BITMAPFILEHEADER in front. It decodes with
        /// OnLoad, so the frame keeps its pixels after the using block disposes the stream. Any
        /// exception is logged and gives null, which lets GetBitmapFrame try GetImage.
        /// </summary>
        private BitmapFrame GetBitmapFrameFromDeviceIndependentBitmap()
        {
            try
            {
                // The as-cast yields null for any other returned type, and the retry helper yields
                // null after ten failed reads; both cases end here.
                using (MemoryStream memoryStream = TryGetClipboardDib() as MemoryStream)
                {
                    if (memoryStream == null)
                        return null;

                    byte[] dibBuffer = new byte[memoryStream.Length];

                    memoryStream.Read(dibBuffer, 0, dibBuffer.Length);

                    var fileHeaderBytes = GetBitmapFileHeaderBytes(dibBuffer);

                    using (MemoryStream bitmapMemoryStream = new MemoryStream())
                    {
                        // File header first, then the whole DIB unchanged, so bfOffsetBits counts
                        // from the start of this stream.
                        bitmapMemoryStream.Write(fileHeaderBytes, 0, GetBitmapFileHeaderSize());
                        bitmapMemoryStream.Write(dibBuffer, 0, dibBuffer.Length);
                        bitmapMemoryStream.Seek(0, SeekOrigin.Begin);

                        return BitmapFrame.Create(bitmapMemoryStream, BitmapCreateOptions.IgnoreImageCache,
                            BitmapCacheOption.OnLoad);
                    }
                }
            }
            catch (Exception e)
            {
                LogManager.Instance.WriteMessage(e.StackTrace);
                LogManager.Instance.WriteMessage(e.Message);
            }

            return null;
        }

        private BitmapFrame GetBitmapFrameUsingGetImage()
        {
            if (!global::System.Windows.Clipboard.ContainsImage())
                return null;

            return BitmapFrame.Create(TryGetClipboardImage());
        }

        private byte[] GetBitmapFileHeaderBytes(byte[] dibBuffer)
        {
            // Example, with H as the file header size. An 8-bit DIB with biSize 40, biClrUsed 0
            // and biCompression 0 gives an offset of H + 40 + (4 << 8 = 1024, i.e. 256 entries of
            // 4 bytes) = H + 1064. With biClrUsed 16 the shift term drops and the table adds 16 *
            // 4 = 64. biCompression 3 with a 40-byte header adds 12. A 24-bit BI_RGB DIB gives H +
            // 40. bfSize adds biSizeImage to H + biSize.
            var bitmapInfoHeader = ByteArrayStructConverter.FromByteArray<BITMAPINFOHEADER>(dibBuffer);

            // bfOffsetBits points past both headers, any bitfield masks and the colour table, 4
            // bytes per entry, to where pixel data starts.
            return ByteArrayStructConverter.ToByteArray(new BITMAPFILEHEADER
            {
                bfType = BITMAPFILEHEADER.BM,
                bfSize = GetBitmapFileHeaderSize() + bitmapInfoHeader.biSize + bitmapInfoHeader.biSizeImage,
                bfReserved1 = 0,
                bfReserved2 = 0,
                bfOffsetBits = GetBitmapFileHeaderSize() + bitmapInfoHeader.biSize +
                               bitmapInfoHeader.biClrUsed * 4 +
                               (bitmapInfoHeader.biClrUsed == 0 && bitmapInfoHeader.biBitCount <= 8
                                   ? 4 << bitmapInfoHeader.biBitCount
                                   : 0) +
                               (bitmapInfoHeader.biCompression == 3 && bitmapInfoHeader.biSize == 40 ? 12 : 0)
            });
        }

        /// <summary>
        /// Marshal size of the struct as declared. Both the offset sum and the stream write use it,
        /// so the two agree.
        /// </summary>
        private int GetBitmapFileHeaderSize()
        {
            return Marshal.SizeOf(typeof(BITMAPFILEHEADER));
        }

        private string TryGetClipboardData(IDataObject dataObject, string format)
        {
            // A null from GetData passes through the cast as null; only a read that throws is
            // retried.
            return TryGetClipboardData(string.Empty, () => (string)dataObject.GetData(format, true));
        }

        private object TryGetClipboardDib()
        {
            return TryGetClipboardData<object>(null, () => global::System.Windows.Clipboard.GetData(global::System.Windows.DataFormats.Dib));
        }

        private BitmapSource TryGetClipboardImage()
        {
            return TryGetClipboardData<BitmapSource>(null, () => global::System.Windows.Clipboard.GetImage());
        }

        /// <summary>
        /// Calls action up to GetClipboardRetryCount (10) times, sleeping GetClipboardDelay (100
        /// ms) after each throw, and stops at the first call that returns. If all ten throw, about
        /// one second has been spent sleeping and defaultValue is returned. The sleep blocks the
        /// calling thread, which on the GetClipboard path is the STA thread from StartSTATask.
        /// </summary>
        private TResult TryGetClipboardData<TResult>(TResult defaultValue, Func<TResult> action)
        {
            TResult result = defaultValue;
            for (int i = 0; i < GetClipboardRetryCount; i++)
            {
                try
                {
                    result = action();
                    break;
                }
                catch (Exception e)
                {
                    LogManager.Instance.Write(e.StackTrace);
                    LogManager.Instance.Write(e.Message);
                }

                global::System.Threading.Thread.Sleep(GetClipboardDelay);
            }

            return result;
        }

        /// <summary>
        /// The result tells ProcessClipboardQueue whether to call ContinueClipboard at once. It is
        /// true after a plain message send. It is false for an empty string, an unknown type, or a
        /// send that starts a file transfer, whose end is handled by the socket Completed handler
        /// instead.
        /// </summary>
        private async Task<bool> SendClipboard(ClipboardData clipboardData)
        {
            try
            {
                LogManager.Instance.Write("In");

                switch ((ClipboardType)clipboardData.Type)
                {
                    case ClipboardType.Text:
                        return await SendTextClipboard(clipboardData);

                    case ClipboardType.HTML:
                        return await SendHtmlClipboard(clipboardData);

                    case ClipboardType.Image:
                        return await SendImageClipboard(clipboardData);


                    default:
                        return false;
                }
            }
            finally
            {
                LogManager.Instance.Write("Out");
            }
        }

        private async Task<bool> SendTextClipboard(ClipboardData clipboardData)
        {
            if (string.IsNullOrEmpty(clipboardData.ClipboardString))
                return false;

            await FlowSessionManager.Instance.SendFlowMessage(
                new SendClipdataSyncCommand((ClipboardType)clipboardData.Type, clipboardData.ClipboardString));

            await ReportClipboardSent();

            return true;
        }

        private async Task<bool> SendHtmlClipboard(ClipboardData clipboardData)
        {
            if (string.IsNullOrEmpty(clipboardData.ClipboardString))
                return false;

            // The string is replaced on the item itself, so the sync command carries the extracted
            // fragment rather than the full clipboard HTML.
            clipboardData.ClipboardString = GetHTMLFragment(clipboardData.ClipboardString);

            // With local images, the command carries the file list and ReadyFileTransfer starts
            // sending the files. Returning false keeps this item current until the Completed event
            // with status Sent reports the send and calls ContinueClipboard.
            if (clipboardData.FileList?.Count > 0)
            {
                await FlowSessionManager.Instance.SendFlowMessage(
                    new SendClipdataSyncCommand((ClipboardType)clipboardData.Type, clipboardData.ClipboardString,
                        clipboardData.FileList));

                await ReadyFileTransfer(clipboardData);

                return false;
            }

            await FlowSessionManager.Instance.SendFlowMessage(
                new SendClipdataSyncCommand((ClipboardType)clipboardData.Type, clipboardData.ClipboardString));

            await ReportClipboardSent();

            return true;
        }

        /// <summary>
        /// The send report for images also comes from the socket Completed handler, not from here.
        /// </summary>
        private async Task<bool> SendImageClipboard(ClipboardData clipboardData)
        {
            if (clipboardData.FileList?.Count <= 0)
                return false;

            await FlowSessionManager.Instance.SendFlowMessage(
                new SendClipdataSyncCommand((ClipboardType)clipboardData.Type, clipboardData.ClipboardString,
                    clipboardData.FileList));

            await ReadyFileTransfer(clipboardData);

            return false;
        }

        private async Task ReportClipboardSent()
        {
            ValnoRiaAnalytics.Log(
                new ClipboardSentEventLog()
                .AddConnectionType((int)AuthenticationLocalSettings.AuthenticatedDevice.DeviceType));
        }

        /// <summary>
        /// Removes the fragment markers, wraps what is left with HtmlFormatHelper.CreateHtmlFormat,
        /// and reads its static fragment back. If that gives an empty string, the fragment is read
        /// from the original clipboard HTML instead.
        /// </summary>
        private string GetHTMLFragment(string clipboardHtml)
        {
            var formattedHtml =
                Windows.ApplicationModel.DataTransfer.HtmlFormatHelper.CreateHtmlFormat(
                    GetFragmentTagRemovedHTML(clipboardHtml));

            LogManager.Instance.Write($"formattedHtml : {formattedHtml}");

            var html = Windows.ApplicationModel.DataTransfer.HtmlFormatHelper.GetStaticFragment(formattedHtml);

            return string.IsNullOrEmpty(html)
                ? Windows.ApplicationModel.DataTransfer.HtmlFormatHelper.GetStaticFragment(clipboardHtml)
                : html;
        }

        /// <summary>
        /// Spacing variants of the markers. Each list is tried in this order, and only the first
        /// variant found is acted on.
        /// </summary>
        private readonly List<string> StartFragmentTags = new List<string> {"<!--StartFragment-->", "<!--StartFragment -->", "<!-- StartFragment-->"};
        private readonly List<string> EndFragmentTags = new List<string> {"<!--EndFragment-->", "<!--EndFragment -->", "<!-- EndFragment-->"};

        /// <summary>
        /// Example:
        /// "...&lt;body&gt;&lt;!--StartFragment--&gt;&lt;b&gt;x&lt;/b&gt;&lt;!--EndFragment--&gt;&lt;/body&gt;"
        /// becomes "&lt;b&gt;x&lt;/b&gt;". Everything up to and including the start marker is
        /// removed, then everything from the end marker on, then surrounding whitespace.
        /// </summary>
        private string GetFragmentTagRemovedHTML(string html)
        {
            html = GetStartFragmentTagRemovedHTML(html);
            html = GetEndFragmentTagRemovedHTML(html);

            return html.Trim();
        }

        private string GetStartFragmentTagRemovedHTML(string html)
        {
            foreach (var startFragmentTag in StartFragmentTags)
            {
                var index = html.IndexOf(startFragmentTag);

                // Removes from index 0 through the end of the marker. Without any marker the text
                // is returned whole.
                if (index != -1)
                    return html.Remove(0, index + startFragmentTag.Length);
            }

            return html;
        }

        private string GetEndFragmentTagRemovedHTML(string html)
        {
            foreach (var endFragmentTag in EndFragmentTags)
            {
                var index = html.IndexOf(endFragmentTag);

                if (index != -1)
                {
                    // Cuts at the first occurrence of the first listed variant found, dropping the
                    // marker and everything after it.
                    return html.Remove(index, html.Length - index);
                }
            }

            return html;
        }
    }
}
