/*
 * Base for the commands received from the phone. It holds the deserialized message, exposes its
 * protocol version, command name and command type, and leaves Execute to each subclass. It also
 * provides the dashed start and end log lines and a field-by-field dump of NotificationData, which
 * the call command uses.
 */
using Quavilor.ValnoRia.Notification.Data;
using Quavilor.ValnoRia.Notification.DataContracts;
using Quavilor.ValnoRia.Notification.Managers;
using Quavilor.Foundation.Diagnostics;
using System.Threading.Tasks;

namespace Quavilor.ValnoRia.Notification.Receiver
{
    public abstract class RecvFlowCommand
    {
        /// <summary>
        /// Resolves to the runtime subclass name, e.g. "RecvCallCommand", so log lines show which
        /// command ran.
        /// </summary>
        protected string Name => GetType().Name;
        /// <summary>
        /// Set once in the constructor, and the private setter keeps subclasses from replacing it;
        /// if the message is null, each getter below throws NullReferenceException.
        /// </summary>
        protected FlowMessage Message { get; private set; }

        public RecvFlowCommand(FlowMessage message)
        {
            Message = message;
        }

        /// <summary>
        /// Each subclass implements this to act on its own part of Message.Body.
        /// </summary>
        public abstract Task Execute();

        public FlowMessage GetMessage()
        {
            return Message;
        }

        public int GetProtocolVersion()
        {
            return Message.ProtocolVersion;
        }

        public string GetCommandName()
        {
            return Message.Cmd;
        }

        public FlowCommandType GetCommandType()
        {
            // Derived from the message on each call rather than cached; the factory uses the same
            // call to choose the subclass.
            return Message.GetFlowCommandType();
        }

        #region for log
        protected virtual void LogStartMessage()
        {
            // The dashed rule pairs with the one in LogEndMessage so one command's lines stand
            // apart in the log; an override of one should keep the pair.
            LogManager.Instance.WriteMessage("--------------------------------------------------------------------------------------------------------------------------------------------");
            LogManager.Instance.WriteMessage(" [" + Name + "] Run");
        }

        protected virtual void LogEndMessage()
        {
            LogManager.Instance.WriteMessage("--------------------------------------------------------------------------------------------------------------------------------------------");
        }

        /// <summary>
        /// Writes one line per field in a fixed order; a null string field prints as an empty value
        /// because concatenation treats null as empty.
        /// </summary>
        protected void LogAlarmCallBodyMessage(NotificationData notiData)
        {
            LogManager.Instance.WriteMessage(string.Format(" NotiCategory - {0}", notiData.NotiCategory));
            LogManager.Instance.WriteMessage(" Title - " + notiData.Title);
            LogManager.Instance.WriteMessage(" Content - " + notiData.Content);
            LogManager.Instance.WriteMessage(" Group - " + notiData.Group);
            LogManager.Instance.WriteMessage(" Tag - " + notiData.Tag);
            LogManager.Instance.WriteMessage(string.Format(" IsRemovedFromPhone - {0}", notiData.IsRemovedFromPhone));
            LogManager.Instance.WriteMessage(string.Format(" IsSnoozeEnabled - {0}", notiData.IsSnoozeEnabled));
            LogManager.Instance.WriteMessage(string.Format(" IsGhostToast - {0}", notiData.IsGhostToast));
        }
        #endregion
    }
}
