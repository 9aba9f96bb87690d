/*
 * Event 9027 recorded under the new-device selection screen SF_PC_107, not the pairing screen.
 */
namespace Quavilor.ValnoRia.Analytics.Events.Pair
{
    public class DontSeeYourDeviceEventLog : SelectNewDevicesToRegisterEventLog
    {
        private const string DontSeeYourDeviceEventId = "9027";

        public DontSeeYourDeviceEventLog() : base(DontSeeYourDeviceEventId)
        {
        }
    }
}
