/*
 * Converts a received NotificationDataContract into a NotificationData. Create wraps the contract
 * in a NotificationParser, and GetData runs the full stage pipeline, returning null for a null
 * contract. Each GetData call builds a new record and repeats the image file writes.
 */
using Quavilor.ValnoRia.Notification.Data;
using Quavilor.ValnoRia.Notification.DataContracts;
using Quavilor.ValnoRia.Notification.DataConverter.Parser;
using Quavilor.ValnoRia.Notification.DataConverter.Parser.Notification;

namespace Quavilor.ValnoRia.Notification.DataConverter
{
    public class ValnoRiaDataConverter
    {
        private IDataContractParser parser;

        private ValnoRiaDataConverter(NotificationDataContract notificationDataContract)
        {
            parser = NotificationParser.Get(notificationDataContract);
        }

        public static ValnoRiaDataConverter Create(NotificationDataContract notificationDataContract) =>
            new ValnoRiaDataConverter(notificationDataContract);

        public NotificationData GetData() =>
            parser.Parse();
    }
}
