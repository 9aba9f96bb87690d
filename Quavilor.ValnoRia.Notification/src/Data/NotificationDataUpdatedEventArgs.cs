/*
 * Carries a serializable description of a change to notification rows: the affected ids, the
 * SQLite command type, the notification type and a data-type string. Both enums are stored as
 * ints.
 */
using Quavilor.Data.SQLite;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Quavilor.ValnoRia.Notification.Data
{
    [DataContract]
    public class NotificationDataUpdatedEventArgs
    {
        [DataMember]
        public List<Guid> Ids { get; set; }
        [DataMember]
        public int CommandType { get; set; }
        [DataMember]
        public int NotificationType { get; set; }
        [DataMember]
        public string DataType { get; set; }

        public NotificationDataUpdatedEventArgs(
            List<Guid> ids,
            SQLiteCommandType commandType,
            NotificationDataType notificationType,
            string dataType)
        {
            Ids = ids;
            // The enums are cast to int, so the serialized contract carries plain numbers, and
            // receivers must cast them back to SQLiteCommandType and NotificationDataType.
            CommandType = (int)commandType;
            NotificationType = (int)notificationType;
            DataType = dataType;
        }
    }
}
