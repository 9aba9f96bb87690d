/*
 * Serializable event data that holds a single host name, set in the constructor and exposed as a
 * data member.
 */
using System.Runtime.Serialization;

namespace Quavilor.ValnoRia.Notification.Connection
{
    [DataContract]
    public class WiFiDirectConnectedEventArgs
    {
        public WiFiDirectConnectedEventArgs(string localHostName)
        {
            this.LocalHostName = localHostName;
        }

        [DataMember]
        public string LocalHostName { get; set; }
    }
}
