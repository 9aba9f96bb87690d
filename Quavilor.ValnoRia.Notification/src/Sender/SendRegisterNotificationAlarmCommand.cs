/*
 * Sends a register-notification-alarm command for one app's notifications, identified by flow key
 * and package name, with a flag saying whether its alarm is off.
 */
using Quavilor.ValnoRia.Notification.Data;
using Quavilor.ValnoRia.Notification.DataContracts;

namespace Quavilor.ValnoRia.Notification.Sender
{
    public class SendRegisterNotificationAlarmCommand : SendFlowCommand
    {
        public SendRegisterNotificationAlarmCommand(string flowKey, string packageName, bool isAlarmOff)
            : base(ToRegisterNotificationAlarmMessage(flowKey, packageName, isAlarmOff), "")
        {
        }

        private static FlowMessage ToRegisterNotificationAlarmMessage(string flowKey, string packageName, bool isAlarmOff)
        {
            return new FlowMessage
            {
                Cmd = FlowCommandType.RecvRegisterNotificationAlarmCommand.ToString(),
                Body = GetRegisterNotificationAlarmFlowMessageBody(flowKey, packageName, isAlarmOff)
            };
        }

        /// <summary>
        /// Only FlowKey, PackageName and IsAlarmOff are set; every other field of the notification
        /// contract keeps its default.
        /// </summary>
        private static FlowMessageBody GetRegisterNotificationAlarmFlowMessageBody(string flowKey, string packageName, bool isAlarmOff)
        {
            return new FlowMessageBody
            {
                Notification = new NotificationDataContract
                {
                    FlowKey = flowKey,
                    PackageName = packageName,
                    IsAlarmOff = isAlarmOff
                }
            };
        }
    }
}
