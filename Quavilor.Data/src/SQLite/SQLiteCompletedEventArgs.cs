/*
 * Carries the result of a finished SQLite command: the command type, the entity's type name, a
 * NeedEvent flag, and optionally the affected objects and their count. Every property is a
 * DataMember, so all of them are serialized.
 */
using System;
using System.Runtime.Serialization;
using System.Collections.Generic;

namespace Quavilor.Data.SQLite
{
    [DataContract]
    public class SQLiteCompletedEventArgs
    {
        /// <summary>
        /// dataType must not be null, because reading .Name on it would throw.
        /// </summary>
        public SQLiteCompletedEventArgs(SQLiteCommandType type, Type dataType, bool needEvent)
        {
            Type = type;
            // Stores only the short type name without namespace, as the other constructor does.
            DataType = dataType.Name;
            NeedEvent = needEvent;
            // -1 marks that no count was supplied, unlike a real zero. CompletedObjects stays null
            // on this path.
            CompletedCount = -1;
        }

        public SQLiteCompletedEventArgs(SQLiteCommandType type, Type dataType, bool needEvent,
            List<object> completedObjects, int completedCount)
        {
            Type = type;
            // Stores only the short type name without namespace.
            DataType = dataType.Name;
            NeedEvent = needEvent;
            // The caller's list is stored by reference, not copied, so later changes to it show
            // through this property.
            CompletedObjects = completedObjects;
            CompletedCount = completedCount;
        }

        [DataMember]
        public SQLiteCommandType Type { get; set; }

        [DataMember]
        public string DataType { get; set; }

        [DataMember]
        public bool NeedEvent { get; set; }

        [DataMember]
        public List<object> CompletedObjects { get; set; }

        [DataMember]
        public int CompletedCount { get; set; }
    }
}
