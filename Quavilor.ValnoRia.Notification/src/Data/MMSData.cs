/*
 * Carries one multimedia message item (file name, display name, text and an int type) as a data
 * contract whose constructor starts the strings empty and the type at zero.
 */
using System.Runtime.Serialization;

namespace Quavilor.ValnoRia.Notification.Data
{
    [DataContract]
    public class MMSData
    {
        [DataMember]
        public string FileName { get; set; }

        [DataMember]
        public string DisplayFileName { get; set; }

        [DataMember]
        public string Text { get; set; }

        [DataMember]
        public int Type { get; set; }

        public MMSData()
        {
            FileName = "";
            DisplayFileName = "";
            Text = "";
            Type = 0;
        }
    }
}
