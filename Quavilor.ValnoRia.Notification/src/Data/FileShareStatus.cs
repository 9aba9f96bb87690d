/*
 * File share states. Unknown is -1 and None is 0, and the remaining thirteen are numbered 1 to 13
 * in declaration order, covering connecting, sending, receiving, failure and cancellation
 * outcomes.
 */
using Quavilor.Storage;
using Windows.Storage;
using Windows.Storage.AccessCache;

namespace Quavilor.ValnoRia.Notification.Data
{
    public enum FileShareStatus
    {
        Unknown = -1,
        None = 0,
        Connecting,
        ConnectingFailed,
        Sending,
        SendingFailed,
        Sent,
        Receiving,
        ReceivingFailed,
        Received,
        Failed,
        NotFile,
        RemovedFromDB,
        SendingCanceled,
        ReceivingCanceled
    }
}
