/*
 * Wraps ready-made JSON; Message stays null, so GetMessage deserializes it.
 */
namespace Quavilor.ValnoRia.Notification.Sender
{
    public class SendTransferTestWiFiControlCommand : SendFlowCommand
    {
        public SendTransferTestWiFiControlCommand(string jsonString)
            : base(jsonString)
        {
        }
    }
}
