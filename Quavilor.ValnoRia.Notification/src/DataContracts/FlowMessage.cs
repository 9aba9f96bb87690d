/*
 * Defines the envelope for every message: a command name, an optional body, a result string and a
 * protocol version. A newly constructed message is stamped with this PC's notification version,
 * and GetFlowCommandType maps the command string onto FlowCommandType.
 */
using System;
using System.Runtime.Serialization;

using Quavilor.Foundation.Diagnostics;
using Quavilor.ValnoRia.Notification.Data;
using Quavilor.ValnoRia.Version;

namespace Quavilor.ValnoRia.Notification.DataContracts
{
    [DataContract]
    public sealed class FlowMessage
    {
        public FlowMessage()
        {
            // Sets the outgoing version from the local PC's version, not from the target device's
            // version.
            this.ProtocolVersion = VersionChecker.Instance.GetPCNotificationVersion();
        }

        [DataMember(Name = "CMD")]
        public string Cmd { get; set; }

        [DataMember(Name = "BODY")]
        public FlowMessageBody Body { get; set; }

        [DataMember(Name = "RESULT")]
        public string Result { get; set; }

        [DataMember(Name = "VERSION")]
        public int ProtocolVersion { get; set; }
        
        // it will use for search command enum value
        public FlowCommandType GetFlowCommandType()
        {
            FlowCommandType type = FlowCommandType.None;
            // On failure TryParse overwrites type with the enum's zero value, so the None
            // initializer above does not decide the result. A null, unknown or differently cased
            // Cmd fails, while a numeric string such as "3" parses.
            bool isParsed = Enum.TryParse<FlowCommandType>(this.Cmd, out type);
            if (!isParsed)
            {
                // Only the parse flag is logged, not the Cmd text.
                LogManager.Instance.Write($"(TryParse: {isParsed})");
            }
            return type;
        }
    }
}
