/*
 * Processes the phone's handshake. It records the phone's protocol version and stops unless that
 * version is acceptable. It then stops the pending response check, applies any hotspot and HDMI
 * state carried in the body, and refreshes the session info. If the paired device has clipboard
 * sync on, it starts the clipboard service. Last, it writes the connection type to the log and to
 * analytics.
 */
using Quavilor.ValnoRia.Analytics;
using Quavilor.ValnoRia.Analytics.Events.NonUI;
using Quavilor.ValnoRia.Notification.Connection.Checker;
using Quavilor.ValnoRia.Notification.DataContracts;
using Quavilor.ValnoRia.Notification.Managers;
using Quavilor.ValnoRia.Settings;
using Quavilor.ValnoRia.Settings.Authentication;
using Quavilor.ValnoRia.Version;
using Quavilor.Foundation.Diagnostics;
using System;
using System.Threading.Tasks;

namespace Quavilor.ValnoRia.Notification.Receiver
{
    public class RecvHandshakeCommand : RecvFlowCommand
    {
        public RecvHandshakeCommand(FlowMessage message)
            : base(message)
        {
        }

        public override async Task Execute()
        {
            LogManager.Instance.Write();

            VersionChecker.Instance.SetTargetDeviceNotificationVersion(Message.ProtocolVersion);

            if (!await VersionChecker.Instance.IsAvailableNotificationVersion())
            {
                return;
            }

            // Reached only for an acceptable version; a rejected handshake returns above and
            // leaves the response check and hotspot state untouched.
            ResponseChecker.StopResponseCheck();

            // The hotspot and HDMI sections are optional, so each is applied only when present,
            // and the managers keep their current state otherwise.
            if (Message.Body != null && Message.Body.Hotspot != null)
            {
                HotspotControlManager.Instance.SetStatus(Message.Body.Hotspot.HotspotStatus, Message.Body.Hotspot.HotspotSupport);
            }

            if (Message.Body != null && Message.Body.Hdmi != null)
            {
                MirroringManager.Instance.IsHdmiConnected = Message.Body.Hdmi.IsConnected;
            }

            // Runs after both optional updates above.
            FlowSessionManager.Instance.UpdateNotificationSessionInfos();
            await OnHandshakeReceived();
        }

        #region private functions
        private async Task OnHandshakeReceived()
        {
            await SetClipboardStatus();
            LogHandshake();
        }

        private async Task SetClipboardStatus()
        {
            CompanionDeviceInfo companionDevice = AuthenticationLocalSettings.FindAuthenticatedCompanionDevice();
            // Without a stored companion device there is nothing to enable; this method only
            // starts the clipboard service and never turns it off when the setting is off.
            if (companionDevice == null)
            {
                return;
            }

            if (companionDevice.Settings.IsClipboardOn)
            {
                await AppServiceManager.RunClipboardService(true);
            }
        }

        private void LogHandshake()
        {
            // Skipped when no device is authenticated, since both the log line and the analytics
            // event read its DeviceType.
            if (AuthenticationLocalSettings.AuthenticatedDevice == null)
            {
                return;
            }

            LogManager.Instance.Write($"Type : {AuthenticationLocalSettings.AuthenticatedDevice.DeviceType.ToString()}, " +
                                      $"Method : {ValnoRiaSettings.ValnoRiaConnectionType.ToString()}");

            // The enums are cast to int, so analytics records their numeric values rather than
            // their names.
            ValnoRiaAnalytics.Log(new HandshakeEventLog().AddConnectionTypeAndMethod(
                (int)AuthenticationLocalSettings.AuthenticatedDevice.DeviceType,
                (int)ValnoRiaSettings.ValnoRiaConnectionType));
        }
        #endregion
    }
}
