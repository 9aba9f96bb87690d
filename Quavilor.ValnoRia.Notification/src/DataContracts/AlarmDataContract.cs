/*
 * Defines the alarm payload exchanged inside a flow message body; each property is written and
 * read under the short key named in its DataMember attribute, not under its C# name.
 */
using System.Runtime.Serialization;

namespace Quavilor.ValnoRia.Notification.DataContracts
{
    [DataContract]
    public class AlarmDataContract
    {
        [DataMember(Name = "sName")]
        public string Name { get; set; }

        [DataMember(Name = "sTime")]
        public string Time { get; set; }

        /// <summary>
        /// Date is stored under the key sAlertTime, so the property name and the serialized key
        /// differ here.
        /// </summary>
        [DataMember(Name = "sAlertTime")]
        public string Date { get; set; }

        [DataMember(Name = "sAlarmStatus")]
        public string Status { get; set; }

        [DataMember(Name = "bSzActive")]
        public bool IsSnoozeEnabled { get; set; }
    }
}
