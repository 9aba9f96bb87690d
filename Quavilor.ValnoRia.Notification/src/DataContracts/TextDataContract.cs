/*
 * Holds shared text as a title and a body.
 */
using System.Runtime.Serialization;

namespace Quavilor.ValnoRia.Notification.DataContracts
{
    [DataContract]
    public class TextDataContract
    {
        /// <summary>
        /// An explicit empty parameterless constructor; it sets nothing.
        /// </summary>
        public TextDataContract()
        {
        }

        [DataMember(Name = "title")]
        public string Title { get; set; }

        [DataMember(Name = "body")]
        public string Body { get; set; }
    }
}
