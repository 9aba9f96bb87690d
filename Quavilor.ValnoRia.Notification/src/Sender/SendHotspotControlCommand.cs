/*
 * Sends a hotspot control command whose Result text selects enable, disable or a password check.
 */
using Quavilor.ValnoRia.Notification.Connection.Checker;
using Quavilor.ValnoRia.Notification.Data;
using Quavilor.ValnoRia.Notification.DataContracts;

namespace Quavilor.ValnoRia.Notification.Sender
{
    public class SendHotspotControlCommand : SendFlowCommand
    {
        private static readonly string HotspotResult_Enable = "ENABLE";

        private static readonly string HotspotResult_Disable = "DISABLE";

        private static readonly string HotspotResult_CheckPassword = "CheckPassword";

        public SendHotspotControlCommand(bool enable, bool forceConnect = true) 
            : base(SendFlowCommand.ToMessageWithResult(FlowCommandType.RecvHotspotControlCommand, GetHotspotResult(enable, forceConnect)), "")
        {
        }

        /// <summary>
        /// Disabling ignores forceConnect. Enabling gives "ENABLE" when forceConnect is true and
        /// "CheckPassword" when it is false.
        /// </summary>
        private static string GetHotspotResult(bool enable, bool forceConnect = true)
        {
            if (enable && !forceConnect)
                return HotspotResult_CheckPassword;

            if (!enable)
                return HotspotResult_Disable;

            return HotspotResult_Enable;
        }
    }
}
