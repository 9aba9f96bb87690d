/*
 * Reasons a file share failed, split by send or receive and by start or completion, plus two
 * phone-side causes. None is the default value 0.
 */
namespace Quavilor.ValnoRia.Notification.Data
{
    public enum FileShareFailedReason
    {
        None,
        SendFileTransferStartFailed,
        SendFileTransferCompletedFailed,
        ReceiveFileTransferStartFailed,
        ReceiveFileTransferCompletedFailed,
        FailedTurnOnWiFiFromPhone,
        ReceivedShareStopFromMobile,
    }
}
