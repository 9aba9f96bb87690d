/*
 * The base for each parsing stage. It holds the source contract given at construction and the
 * shared record set by SetData. SetData must be called before Parse; otherwise data stays null and
 * the stages return null.
 */
using Quavilor.ValnoRia.Notification.Data;
using Quavilor.ValnoRia.Notification.DataContracts;

namespace Quavilor.ValnoRia.Notification.DataConverter.Parser.Notification
{
    public abstract class NotificationParsingElement : IDataContractParser
    {
        protected NotificationDataContract source;

        protected NotificationData data;

        public abstract NotificationData Parse();

        protected NotificationParsingElement(NotificationDataContract source)
        {
            this.source = source;
        }

        public void SetData(NotificationData data)
        {
            this.data = data;
        }
    }
}
