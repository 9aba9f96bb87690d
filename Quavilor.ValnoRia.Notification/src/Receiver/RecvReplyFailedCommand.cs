/*
 * Marks a message thread as having a failed reply when the phone reports one, mapping the
 * notification's flow key to a tag and passing that tag and the ticks to NotificationDataManager.
 */
using Quavilor.ValnoRia.Notification.DataContracts;
using Quavilor.ValnoRia.Notification.Managers;
using System.Threading.Tasks;

namespace Quavilor.ValnoRia.Notification.Receiver
{
    public class RecvReplyFailedCommand : RecvFlowCommand
    {
        public RecvReplyFailedCommand(FlowMessage message)
            : base(message)
        {
        }

        public async override Task Execute()
        {
            NotificationDataContract notiDataContract = Message.Body.Notification;
            // Ignored unless the message has a flow key and reports a failed reply; the mark is
            // always set to true and never cleared here.
            if (string.IsNullOrEmpty(notiDataContract.FlowKey) || notiDataContract.IsReplyFailed == false)
            {
                return;
            }

            string tag = FlowKeyManager.Instance.GetTag(notiDataContract.FlowKey);
            NotificationDataManager.Instance.MarkMessageThreadAsReplyFailed(tag, notiDataContract.Ticks, true);
        }
    }
}
