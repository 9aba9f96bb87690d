/*
 * Base for file-transfer events: the constructor validates a result and a file count, then stores
 * the result under the File Transfer Result dimension and the count as the event value. Result
 * must be Success (0) or Fail (1), and it is checked first, so when both arguments are bad the
 * exception reports the result.
 */
using System;
using QuavilorAnalyticsCommon.Domain.Entities;

namespace Quavilor.ValnoRia.Analytics.Events.NonUI
{
    public abstract class FlowHistoryFileEventLog : NonUIEventLog
    {
        public const string FileTransferResultKey = "File Transfer Result";
        public const int Success = 0;
        public const int Fail = 1;

        private const string ResultExceptionMessage = "The result value must be 0 or 1.";
        private const string FileCountExceptionMessage = "File count must be greater than zero.";

        public FlowHistoryFileEventLog(string eventId, int result, int fileCount) : base(eventId)
        {
            if (IsResultOutOfRange(result))
            {
                throw new ArgumentOutOfRangeException(result.ToString(), ResultExceptionMessage);
            }

            if (IsFileCountOutOfRange(fileCount))
            {
                throw new ArgumentOutOfRangeException(fileCount.ToString(), FileCountExceptionMessage);
            }

            base.SetCustomDimension(new CustomDimension().AddEntry(FileTransferResultKey, result.ToString()));
            base.SetEventValue(fileCount.ToString());
        }

        private bool IsResultOutOfRange(int result)
        {
            return (result != Success && result != Fail);
        }

        /// <summary>
        /// Zero files is rejected, unlike the selection counts that allow zero; a fileCount of 3
        /// becomes event value "3".
        /// </summary>
        private bool IsFileCountOutOfRange(int fileCount)
        {
            return (fileCount <= 0);
        }
    }
}
