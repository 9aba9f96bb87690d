/*
 * Reacts to the phone's answer to a hotspot request. A body whose hotspot result is "true"
 * connects with the SSID, MAC address and password it carries. Otherwise the top-level Result
 * chooses between a failure to turn the hotspot on and a disable. Each of these sets a failure
 * reason on HotspotControlManager before calling OnDisabled. Any other result does nothing beyond
 * the log line.
 */
using Quavilor.Toast;
using Quavilor.ValnoRia.Notification.Configuration;
using Quavilor.ValnoRia.Notification.Data;
using Quavilor.ValnoRia.Notification.DataContracts;
using Quavilor.ValnoRia.Notification.Managers;
using Quavilor.ValnoRia.Settings;
using Quavilor.Foundation.Diagnostics;
using System.Threading.Tasks;

namespace Quavilor.ValnoRia.Notification.Receiver
{
    public class RecvHotspotControlCommand : RecvFlowCommand
    {
        private const string DisableString = "DISABLE";
        private const string CantTurnOnWiFiFromPhoneString = "CANT_TURN_ON";
        /// <summary>
        /// Compared by exact, case-sensitive equality, so "True" or "TRUE" does not count as
        /// success.
        /// </summary>
        private const string True = "true";

        public RecvHotspotControlCommand(FlowMessage message)
            : base(message)
        {
        }

        public async override Task Execute()
        {
            LogManager.Instance.Write();

            // The body result is checked first, so a success there wins over any top-level Result;
            // the null checks guard only this branch.
            if (Message.Body != null && Message.Body.Hotspot != null && Message.Body.Hotspot.Result == True)
            {
                await Connect();
            }
            else if (Message.Result == CantTurnOnWiFiFromPhoneString)
            {
                OnCantTurnOn();
            }
            else if (Message.Result == DisableString)
            {
                OnDisable();
            }
        }

        #region private functions
        private async Task Connect()
        {
            await HotspotControlManager.Instance.Connect(Message.Body.Hotspot.HotSpotSSID,
                                                         Message.Body.Hotspot.HotSpotMacAddr,
                                                         Message.Body.Hotspot.HotSpotPassword);
        }

        private void OnCantTurnOn()
        {
            HotspotControlManager.Instance.HotspotFailedReason = HotspotFailedReason.FailedTurnOnHotspotFromPhone;
            HotspotControlManager.Instance.OnDisabled();
        }

        private void OnDisable()
        {
            if (DuplicatedWithFileShare())
            {
                // Both conditions are tested in turn, so when file sharing overlaps a hotspot that
                // is still starting, DisabledByPhone overwrites FileShareDuplicated.
                HotspotControlManager.Instance.HotspotFailedReason = HotspotFailedReason.FileShareDuplicated;
            }

            if (HotspotControlManager.Instance.HotspotStatus == HotspotStatus.Starting)
            {
                HotspotControlManager.Instance.HotspotFailedReason = HotspotFailedReason.DisabledByPhone;
            }

            // Called even when neither condition held, and then the manager keeps whatever failure
            // reason it had before.
            HotspotControlManager.Instance.OnDisabled();
        }

        private bool DuplicatedWithFileShare()
        {
            // True only while a file share runs and the hotspot is connected or starting; sharing
            // with any other hotspot status gives false.
            return ShareManager.Instance.IsFileSharing
                    && (HotspotControlManager.Instance.HotspotStatus == HotspotStatus.Connected
                    || HotspotControlManager.Instance.HotspotStatus == HotspotStatus.Starting);
        }
        #endregion
    }
}
