/*
 * Handles an expired session by logging, clearing the authenticated device and asking the session
 * manager to stop the notification session.
 */
using Quavilor.ValnoRia.Notification.DataContracts;
using Quavilor.ValnoRia.Notification.Managers;
using Quavilor.ValnoRia.Settings.Authentication;
using Quavilor.Foundation.Diagnostics;
using System.Threading.Tasks;

namespace Quavilor.ValnoRia.Notification.Receiver
{
    public class RecvSessionExpiredCommand : RecvFlowCommand
    {
        public RecvSessionExpiredCommand(FlowMessage message)
            : base(message)
        {
        }

        public async override Task Execute()
        {
            LogManager.Instance.Write();

            // The device is not deregistered here as it is on enrollment deletion; only the
            // current authentication is dropped.
            AuthenticationLocalSettings.AuthenticatedDevice = null;

            FlowSessionManager.Instance.StopNotificationSession();
        }
    }
}
