/*
 * Chains the notification parsing stages. The constructor builds the stages in a fixed order over
 * one source contract. Parse creates a fresh NotificationData, hands it to each stage through
 * SetData, and keeps each stage's return value as the input for the next.
 */
using Quavilor.ValnoRia.Notification.Data;
using Quavilor.ValnoRia.Notification.DataContracts;
using System.Collections.Generic;

namespace Quavilor.ValnoRia.Notification.DataConverter.Parser.Notification
{
    public class NotificationParser : NotificationParsingElement
    {
        List<NotificationParsingElement> parsers = new List<NotificationParsingElement>();

        private NotificationParser(NotificationDataContract source) :
            base(source)
        {
            AddParers();
        }

        public static NotificationParser Get(NotificationDataContract dataContract)
        {
            return new NotificationParser(dataContract);
        }

        void AddParers()
        {
            // The order is required. Common sets Ticks, which the image and MMS stages use in
            // names. The alarm stage sets IsAlarmOff before the toast stage reads it.
            parsers.Add(new CommonNotificationParsingElement(source));
            parsers.Add(new ImageNotificationParsingElement(source));
            parsers.Add(new UnknownApplicationNotificationParsingElement(source));
            parsers.Add(new MMSNotificationParsingElement(source));
            parsers.Add(new NotificationAlarmNotificationParsingElement(source));
            parsers.Add(new ToastNotificationParsingElement(source));
        }

        public override NotificationData Parse()
        {
            // A null contract yields null without running any stage.
            if (source == null)
            {
                return null;
            }

            // Each call starts from a new record with a new UniqueID, so calling Parse twice gives
            // two distinct records and repeats the image file writes.
            data = new NotificationData();

            foreach (var parser in parsers)
            {
                parser.SetData(data);
                // Every stage returns null when its data is null, so once one stage returns null,
                // all later stages pass null through and Parse returns null.
                data = parser.Parse();
            }

            return data;
        }
    }
}
