/*
 * Base for outgoing commands, holding a FlowMessage, its JSON text and a target MAC. The message
 * constructor serializes once at construction, so later changes to the message object do not reach
 * JsonString. The JSON constructor leaves Message null and Mac empty.
 */
using System.Threading.Tasks;
using Quavilor.Data.Json;
using Quavilor.ValnoRia.Notification.Data;
using Quavilor.ValnoRia.Notification.DataContracts;

namespace Quavilor.ValnoRia.Notification.Sender
{
    public abstract class SendFlowCommand
    {
        protected FlowMessage Message 
        {
            get; 
            private set;
        }

        protected string JsonString
        {
            get; 
            private set;
        }

        protected string Mac
        {
            get; 
            private set;
        } = string.Empty;

        public SendFlowCommand(FlowMessage message, string mac = "")
        {
            Message = message;
            JsonString = ToJsonString(message);
            Mac = mac;
        }

        public SendFlowCommand(string jsonString)
        {
            JsonString = jsonString;
        }

        /// <summary>
        /// Hooks for subclasses; the base versions do nothing.
        /// </summary>
        public virtual async Task Ready() { }

        public virtual async Task Finish() { }

        public string GetJsonString()
        {
            return JsonString;
        }

        /// <summary>
        /// Without a stored message, the JSON is deserialized again on each call rather than being
        /// kept.
        /// </summary>
        public FlowMessage GetMessage()
        {
            if(Message == null)
            {
                return FromJsonString();
            }

            return Message;
        }

        /// <summary>
        /// Reads Message directly, so it throws for commands built only from a JSON string.
        /// </summary>
        public FlowCommandType GetCommandType()
        {
            return Message.GetFlowCommandType();
        }

        public string GetMac()
        {
            return Mac;
        }

        protected FlowMessage FromJsonString()
        {
            return JsonDataSerializer.Deserialize<FlowMessage>(JsonString);
        }

        protected string ToJsonString(FlowMessage message)
        {
            return JsonDataSerializer.Serialize(message);
        }

        /// <summary>
        /// Cmd is the enum member's name and the body is empty but non-null; Result carries the
        /// given text.
        /// </summary>
        protected static FlowMessage ToMessageWithResult(FlowCommandType type, string result)
        {
            FlowMessage message = ToMessageWithOnlyCommand(type);
            message.Result = result;
            return message;
        }

        protected static FlowMessage ToMessageWithOnlyCommand(FlowCommandType type)
        {
            return new FlowMessage
            {
                Cmd = type.ToString(),
                Body = new FlowMessageBody()
            };
        }
    }
}
