/*
 * Sorts FileShareStatus values into groups. Sent and Received succeed; Failed, ConnectingFailed,
 * SendingFailed and ReceivingFailed fail; Connecting, Sending and Receiving are in progress.
 * Finished means succeeded or failed, and a status in none of these lists returns false from every
 * method.
 */
namespace Quavilor.ValnoRia.Notification.Data
{
    public static class FileShareStatusExtension
    {
        /// <summary>
        /// No status is both in progress and finished, since the lists share no value.
        /// </summary>
        public static bool IsFinished(this FileShareStatus fileStatus)
        {
            return fileStatus.IsSucceed() || fileStatus.IsFailed();
        }
        public static bool IsSucceed(this FileShareStatus fileStatus)
        {
            return (fileStatus == FileShareStatus.Sent ||
                    fileStatus == FileShareStatus.Received);
        }
        public static bool IsFailed(this FileShareStatus fileStatus)
        {
            return (fileStatus == FileShareStatus.Failed ||
                    fileStatus == FileShareStatus.ConnectingFailed ||
                    fileStatus.IsFailedInTransferring());
        }
        public static bool IsFailedInTransferring(this FileShareStatus fileStatus)
        {
            return (fileStatus == FileShareStatus.SendingFailed ||
                    fileStatus == FileShareStatus.ReceivingFailed);
        }
        public static bool IsInProgress(this FileShareStatus fileStatus)
        {
            return (fileStatus == FileShareStatus.Connecting ||
                    fileStatus.IsTransferring());
        }

        public static bool IsTransferring(this FileShareStatus fileStatus)
        {
            return (fileStatus == FileShareStatus.Sending ||
                    fileStatus == FileShareStatus.Receiving);
        }
    }
}
