/*
 * Turns a finished batch of file transfers into toasts and analytics events. Report sorts the
 * batch into four buckets by direction (sending or receiving) and outcome, and keeps a count and
 * the first file name for each bucket. It then calls the four ReportX helpers in a fixed order.
 * Each helper does nothing for an empty bucket. Otherwise it shows a toast through a FileMessage
 * built for that bucket, then logs an analytics event tagged with the authenticated device's type.
 * Everything is static, and no state is kept between calls.
 */
using Quavilor.Foundation.Diagnostics;
using Quavilor.ValnoRia.Analytics;
using Quavilor.ValnoRia.Analytics.Events.NonUI;
using Quavilor.ValnoRia.Notification.DataContracts;
using Quavilor.ValnoRia.Notification.Messages;
using Quavilor.ValnoRia.Settings.Authentication;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Quavilor.ValnoRia.Notification.Data;

namespace Quavilor.ValnoRia.Notification.Managers
{
    public class FileTransferResultReporter
    {
        /// <summary>
        /// A null or empty list returns early with no toasts or events. Only the "(+)" log line is
        /// written.
        /// </summary>
        public static async Task Report(List<ShareContentsDataContract> inProgressFileList)
        {
            LogManager.Instance.Write("(+)");

            // Any exception, such as a null FileInfoData or a failing toast, is logged and
            // swallowed, so callers never see it. Reports after the failing one are skipped.
            try
            {
                if (inProgressFileList == null)
                {
                    return;
                }

                if (!inProgressFileList.Any())
                {
                    return;
                }

                var sentCount = 0;
                var sendingFailedCount = 0;
                var receivedCount = 0;
                var receivingFailedCount = 0;

                var sentFileName = string.Empty;
                var sendingFailedFileName = string.Empty;
                var receivedFileName = string.Empty;
                var receivingFailedFileName = string.Empty;

                foreach (var inProgressFile in inProgressFileList)
                {
                    // A sending entry with any status other than Sent counts as a failure. So does
                    // a receiving entry with any status other than Received. Every entry therefore
                    // lands in exactly one of the four buckets.
                    if (inProgressFile.IsSending)
                    {
                        if (inProgressFile.FileStatus == FileShareStatus.Sent)
                        {
                            // Only the first non-empty name is kept. For sent files a.txt then
                            // b.txt, sentFileName stays a.txt while sentCount reaches 2.
                            sentFileName = GetNewFileName(sentFileName, inProgressFile.FileInfoData.FileName);

                            sentCount++;
                        }
                        else
                        {
                            sendingFailedFileName = GetNewFileName(sendingFailedFileName, inProgressFile.FileInfoData.FileName);

                            sendingFailedCount++;
                        }
                    }
                    else
                    {
                        if (inProgressFile.FileStatus == FileShareStatus.Received)
                        {
                            receivedFileName = GetNewFileName(receivedFileName, inProgressFile.FileInfoData.FileName);

                            receivedCount++;
                        }
                        else
                        {
                            receivingFailedFileName = GetNewFileName(receivingFailedFileName, inProgressFile.FileInfoData.FileName);

                            receivingFailedCount++;
                        }
                    }
                }

                // The reports are awaited one after another, so toasts appear in this order: sent,
                // sending failed, received, receiving failed.
                await ReportSent(sentCount, sentFileName);

                await ReportSendingFailed(sendingFailedCount, sendingFailedFileName);

                await ReportReceived(receivedCount, receivedFileName);

                await ReportReceivingFailed(receivingFailedCount, receivingFailedFileName);
            }
            catch (System.Exception ex)
            {
                LogManager.Instance.Write("Exception : " + ex.Message);
                LogManager.Instance.Write(ex.StackTrace);
            }
        }

        /// <summary>
        /// Returns fileName unchanged once it holds text. Otherwise it returns newFileName, so a
        /// null or empty earlier name is replaced by the next one seen.
        /// </summary>
        private static string GetNewFileName(string fileName, string newFileName)
        {
            if (!string.IsNullOrEmpty(fileName))
            {
                return fileName;
            }

            return newFileName;
        }

        private static async Task ReportSent(int sentCount, string sentFileName)
        {
            // A count of zero means the bucket is empty, so there is no toast and no event.
            if (sentCount <= 0)
            {
                return;
            }

            // The toast comes first and the analytics event second. If the toast throws, the event
            // is not logged.
            await ShowFileTransferSentToast(sentCount, sentFileName);

            // The first argument is 0 here and 1 in ReportSendingFailed; that is the only
            // difference between the two events. The count is the number of files in the bucket.
            ValnoRiaAnalytics.Log(new FlowHistoryFileSentEventLog(0, sentCount).AddConnectionType((int)AuthenticationLocalSettings.AuthenticatedDevice.DeviceType));
        }

        private static async Task ReportSendingFailed(int sendingFailedCount, string sendingFailedFileName)
        {
            if (sendingFailedCount <= 0)
            {
                return;
            }

            await ShowFileTransferSendingFailedToast(sendingFailedCount, sendingFailedFileName);

            ValnoRiaAnalytics.Log(new FlowHistoryFileSentEventLog(1, sendingFailedCount).AddConnectionType((int)AuthenticationLocalSettings.AuthenticatedDevice.DeviceType));
        }

        private static async Task ReportReceived(int receivedCount, string receivedFileName)
        {
            if (receivedCount <= 0)
            {
                return;
            }

            await ShowFileTransferReceivedToast(receivedCount, receivedFileName);

            // Received events use the same 0/1 split as sent events; ReportReceivingFailed passes
            // 1.
            ValnoRiaAnalytics.Log(new FlowHistoryFileReceivedEventLog(0, receivedCount).AddConnectionType((int)AuthenticationLocalSettings.AuthenticatedDevice.DeviceType));
        }

        private static async Task ReportReceivingFailed(int receivingFailedCount, string receivingFailedFileName)
        {
            if (receivingFailedCount <= 0)
            {
                return;
            }

            await ShowFileTransferReceivingFailedToast(receivingFailedCount, receivingFailedFileName);

            ValnoRiaAnalytics.Log(new FlowHistoryFileReceivedEventLog(1, receivingFailedCount).AddConnectionType((int)AuthenticationLocalSettings.AuthenticatedDevice.DeviceType));
        }

        /// <summary>
        /// Logs the count and first name, then builds a sending message that carries only that one
        /// name plus the succeed count. The other three Show methods differ only in direction and
        /// in setting the failed count instead of the succeed count.
        /// </summary>
        private static async Task ShowFileTransferSentToast(int count, string firstFileName = "")
        {
            LogManager.Instance.Write(string.Format("Sent Count : {0}", count));
            LogManager.Instance.Write("Sent File Name(First) : " + firstFileName);

            await RunFileTransferMessage(new FileMessage.FileMessageBuilder()
                                    .SetIsSending(true)
                                    .SetFileNames(new[] { firstFileName })
                                    .SetSucceedCount(count)
                                    .Build());
        }

        private static async Task ShowFileTransferSendingFailedToast(int count, string firstFileName = "")
        {
            LogManager.Instance.Write(string.Format("Sending Failed Count : {0}", count));
            LogManager.Instance.Write("Sending Failed File Name(First) : " + firstFileName);

            await RunFileTransferMessage(new FileMessage.FileMessageBuilder()
                                    .SetIsSending(true)
                                    .SetFileNames(new[] { firstFileName })
                                    .SetFailedCount(count)
                                    .Build());
        }

        private static async Task ShowFileTransferReceivedToast(int count, string firstFileName = "")
        {
            LogManager.Instance.Write(string.Format("Received Count : {0}", count));
            LogManager.Instance.Write("Received File Name(First) : " + firstFileName);

            await RunFileTransferMessage(new FileMessage.FileMessageBuilder()
                                    .SetIsSending(false)
                                    .SetFileNames(new[] { firstFileName })
                                    .SetSucceedCount(count)
                                    .Build());
        }

        private static async Task ShowFileTransferReceivingFailedToast(int count, string firstFileName = "")
        {
            LogManager.Instance.Write(string.Format("Receiving Failed Count : {0}", count));
            LogManager.Instance.Write("Receiving Failed File Name(First) : " + firstFileName);

            await RunFileTransferMessage(new FileMessage.FileMessageBuilder()
                                    .SetIsSending(false)
                                    .SetFileNames(new[] { firstFileName })
                                    .SetFailedCount(count)
                                    .Build());
        }

        private static async Task RunFileTransferMessage(FileMessage message)
        {
            // A new handler is created for each message. Handle is awaited, so it completes before
            // the next report starts.
            await new FileMessageHandler(message).Handle();
        }
    }
}
