/*
 * Turns a raw JSON string into the matching command object. It deserializes a FlowMessage, maps
 * the message's command type through a fixed table to a RecvFlowCommand subclass, and builds that
 * subclass by reflection through its FlowMessage constructor. Bad JSON, an unmapped command type
 * or a missing constructor each return null instead of throwing. Callers must check the result
 * before calling Execute.
 */
using Quavilor.ValnoRia.Notification.Data;
using Quavilor.ValnoRia.Notification.DataContracts;
using Quavilor.Foundation.Diagnostics;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Quavilor.ValnoRia.Notification.Receiver
{
    public class RecvFlowCommandFactory
    {
        /// <summary>
        /// E.g. a message whose type maps to RecvCallCommand returns a new RecvCallCommand that
        /// holds the message, while a type absent from the table returns null.
        /// </summary>
        public static RecvFlowCommand Create(string json)
        {
            FlowMessage flowMessage = GetFlowMessage(json);
            if (flowMessage == null)
            {
                return null;
            }

            FlowCommandType flowCommand = flowMessage.GetFlowCommandType();
            Type recvFlowType;

            if (!recvFlowCommandDictionary.TryGetValue(flowCommand, out recvFlowType))
            {
                return null;
            }

            // Finds a public constructor with exactly one FlowMessage parameter; a type added to
            // the table without one yields null rather than an exception.
            ConstructorInfo constructorInfo = recvFlowType.GetConstructor(new[] { typeof(FlowMessage) });
            if (constructorInfo == null)
            {
                return null;
            }

            // ConstructorInfo.Invoke wraps any exception thrown by the constructor in a
            // TargetInvocationException, and that exception is not caught here.
            return (RecvFlowCommand)constructorInfo.Invoke(new object[] { flowMessage });
        }

        /// <summary>
        /// Maps each supported command type to its handler class; type and class names need not
        /// match, as the device-notification entry shows, and Create returns null for a type
        /// missing here without logging it.
        /// </summary>
        private static readonly Dictionary<FlowCommandType, Type> recvFlowCommandDictionary =
            new Dictionary<FlowCommandType, Type>()
            {
                { FlowCommandType.RecvHandshakeCommand, typeof(RecvHandshakeCommand) },
                { FlowCommandType.RecvSessionExpiredCommand, typeof(RecvSessionExpiredCommand) },
                { FlowCommandType.RecvDeleteEnrollmentCommand, typeof(RecvDeleteEnrollmentCommand) },
                { FlowCommandType.RecvDeviceNotificationEventCommand, typeof(RecvNotificationCommand) },
                { FlowCommandType.RecvAlarmCommand, typeof(RecvAlarmCommand) },
                { FlowCommandType.RecvCallCommand, typeof(RecvCallCommand) },
                { FlowCommandType.RecvRemoveNotificationCommand, typeof(RecvRemoveNotificationCommand) },
                { FlowCommandType.RecvReplyFailedCommand, typeof(RecvReplyFailedCommand) },
                { FlowCommandType.RecvClipdataSyncCommand, typeof(RecvClipdataSyncCommand) },
                { FlowCommandType.RecvHotspotControlCommand, typeof(RecvHotspotControlCommand) },
                { FlowCommandType.RecvHotspotInfoCommand, typeof(RecvHotspotInfoCommand) },
                { FlowCommandType.RecvDragStartCommand, typeof(RecvDragStartCommand) },
                { FlowCommandType.RecvMirroringControlCommand, typeof(RecvMirroringControlCommand) },
                { FlowCommandType.RecvWidiStartOwnerCommand, typeof(RecvWidiStartOwnerCommand) },
                { FlowCommandType.RecvWidiStopOwnerCommand, typeof(RecvWidiStopOwnerCommand) },
                { FlowCommandType.RecvWidiStatusChangedCommand, typeof(RecvWidiStatusChangedCommand) },
                { FlowCommandType.RecvShareStartCommand, typeof(RecvShareStartCommand) },
                { FlowCommandType.RecvShareStopCommand, typeof(RecvShareStopCommand) },
                { FlowCommandType.RecvSocketTransferStartCommand, typeof(RecvSocketTransferStartCommand) },
                { FlowCommandType.RecvSocketTransferCompletedCommand, typeof(RecvSocketTransferCompletedCommand) },
                { FlowCommandType.RecvHdmiInfoCommand, typeof(RecvHdmiInfoCommand) }
            };

        #region private functions
        private static FlowMessage GetFlowMessage(string json)
        {
            try
            {
                // Any deserialization exception is logged by its message only and turned into
                // null, the same result Create gives for an unknown command.
                FlowMessage flowMessage = Quavilor.Data.Json.JsonDataSerializer.Deserialize<FlowMessage>(json);
                return flowMessage;
            }
            catch (Exception ex)
            {
                LogManager.Instance.Write(ex.Message);
            }
            return null;
        }
        #endregion
    }
}
