/*
 * Holds one clipboard item, either text or a file list, in a data contract that stores the
 * clipboard type and the event request as ints. Instances come only from the static factories. One
 * factory copies a socket completion event, one marks an outgoing item, and one unwraps a received
 * sync contract. The last two share a private Create that sets every field at once.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Quavilor.ValnoRia.Notification.Connection;
using Quavilor.ValnoRia.Notification.DataContracts;

namespace Quavilor.ValnoRia.Notification.Data
{
    [DataContract]
    public class ClipboardData
    {
        #region " Property "

        /// <summary>
        /// Holds a ClipboardType cast to int. The constructor starts it at NULL and the factories
        /// overwrite it.
        /// </summary>
        [DataMember]
        public int Type { get; set; }

        [DataMember]
        public int EventRequestType { get; set; }

        [DataMember]
        public string ClipboardString { get; set; }

        /// <summary>
        /// A public field rather than a property, but still a data member, so it is serialized. It
        /// stays null unless a factory passes a list.
        /// </summary>
        [DataMember]
        public List<FileDataContract> FileList;

        /// <summary>
        /// Not a data member, so it is not serialized and a deserialized copy reads false. Only
        /// CreateForSending sets it to true.
        /// </summary>
        public bool IsForSending { get; set; }

        #endregion

        #region " Constructor/Destructor "

        public void SetEventRequestType(ClipboardEventRequestType type)
        {
            EventRequestType = (int)type;
        }

        /// <summary>
        /// Private so that instances come only from the factories; the type starts as NULL and the
        /// event request as None.
        /// </summary>
        private ClipboardData()
        {
            Type = (int)ClipboardType.NULL;
            EventRequestType = (int)ClipboardEventRequestType.None;
        }
        #endregion

        #region " Factory Methods "

        public static ClipboardData Create()
        {
            return new ClipboardData();
        }

        public static ClipboardData Create(SocketCompletedEventArgs args)
        {
            // Built through the private constructor, so EventRequestType keeps its None default
            // and IsForSending stays false.
            return new ClipboardData
            {
                Type = (int)args.ClipboardShareType,
                ClipboardString = args.ClipboardStrings,
                FileList = args.FileList
            };
        }

        public static ClipboardData CreateForSending(ClipboardType type, string clipboardString, List<FileDataContract> fileList = null)
        {
            return Create(true, type, clipboardString, fileList);
        }

        public static ClipboardData CreateForReceiving(ClipboardSyncDataContract clipDataSync)
        {
            // The contract's int Type is cast to ClipboardType only for the shared Create to cast
            // it back to int, so the number passes through unchanged.
            return Create(false, (ClipboardType)clipDataSync.Type, clipDataSync.ClipData, clipDataSync.FileList);
        }

        #endregion

        #region " Internal Methods "
        private static ClipboardData Create(bool isForSending, ClipboardType type, string clipboardString,
            List<FileDataContract> fileList = null)
        {
            return new ClipboardData
            {
                IsForSending = isForSending,
                Type = (int)type,
                ClipboardString = clipboardString,
                FileList = fileList
            };
        }
        #endregion
    }
}
