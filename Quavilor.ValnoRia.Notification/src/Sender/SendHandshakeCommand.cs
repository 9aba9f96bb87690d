/*
 * Builds a handshake message that describes the local device and is addressed to a target MAC. The
 * body puts the local MAC in both the auth config and the remote-device section, with every
 * capability flag false and an empty gear MAC. Ready starts ResponseChecker's response check.
 */
using System.Threading.Tasks;
using Quavilor.ValnoRia.Notification.Connection.Checker;
using Quavilor.ValnoRia.Notification.Data;
using Quavilor.ValnoRia.Notification.DataContracts;

namespace Quavilor.ValnoRia.Notification.Sender
{
    public class SendHandshakeCommand : SendFlowCommand
    {
        /// <summary>
        /// The command type defaults to RecvHandshakeCommand, but callers may pass another type
        /// with the same body; targetMac becomes the command's Mac.
        /// </summary>
        public SendHandshakeCommand(string targetMac, string localDeviceId, string localMacAddress, FlowCommandType type = FlowCommandType.RecvHandshakeCommand)
            :base(ToBaseHandshakeMessage(localDeviceId, localMacAddress, type), targetMac)
        {
        }

        protected static FlowMessage ToBaseHandshakeMessage(string localDeviceId, string localMacAddress, FlowCommandType type)
        {
            return new FlowMessage
            {
                Cmd = type.ToString(),
                Body = GetHandshakeFlowMessageBody(localDeviceId, localMacAddress)
            };
        }

        protected static FlowMessageBody GetHandshakeFlowMessageBody(string localDeviceId, string localMacAddress)
        {
            return new FlowMessageBody
            {
                AuthConfigInfo = new AuthConfigInfoDataContract
                {
                    MacAddress = localMacAddress,
                    IsGearAvailable = false,
                    GearMACAddress = string.Empty,
                    IsBioAuthAvailable = false,
                    IsDynamicLockAvailable = false,
                    IsGearPopupNeed = false
                },
                RemoteDevice = new RemoteDeviceDataContract
                {
                    DeviceId = localDeviceId,
                    MacAddress = localMacAddress
                }
            };
        }

        /// <summary>
        /// Contains no await, so it completes synchronously once the check has been started.
        /// </summary>
        public async override Task Ready()
        {
            ResponseChecker.StartResponseCheck();
        }
    }
}
