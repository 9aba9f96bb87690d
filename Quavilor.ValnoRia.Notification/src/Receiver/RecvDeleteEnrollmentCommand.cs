/*
 * Handles the phone's request to drop this pairing. It looks up the stored companion device,
 * deregisters it, clears the authenticated device, tells the session manager that the enrollment
 * was deleted, and then awaits the stop of the notification session.
 */
using Quavilor.Foundation.Diagnostics;
using Quavilor.ValnoRia.Notification.DataContracts;
using Quavilor.ValnoRia.Notification.Managers;
using Quavilor.ValnoRia.Version;
using Quavilor.ValnoRia.Settings;
using Quavilor.ValnoRia.Settings.Authentication;
using System;
using System.Threading.Tasks;

namespace Quavilor.ValnoRia.Notification.Receiver
{
    public class RecvDeleteEnrollmentCommand : RecvFlowCommand
    {
        public RecvDeleteEnrollmentCommand(FlowMessage message)
            : base(message)
        {
        }

        public async override Task Execute()
        {
            LogManager.Instance.Write();

            // delete authenticated device
            var connectionInfo = AuthenticationLocalSettings.FindAuthenticatedCompanionDevice();
            AuthenticationLocalSettings.DeregisterDevice(connectionInfo);

            // After this, code that checks AuthenticatedDevice for null, such as the handshake
            // logging, skips its work.
            AuthenticationLocalSettings.AuthenticatedDevice = null;

            // stop(delete) session
            FlowSessionManager.Instance.OnDeleteEnrollmentReceived();

            // The session manager learns of the deletion before the session is stopped, and the
            // stop is awaited, so Execute completes only once it is done.
            await FlowSessionManager.Instance.StopNotificationSession();
        }
    }
}
