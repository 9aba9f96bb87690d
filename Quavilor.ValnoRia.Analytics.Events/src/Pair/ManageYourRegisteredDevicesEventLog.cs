/*
 * Pairing-screen event with fixed id 1012 under SF_PC_002; it takes no arguments and carries no
 * data.
 */
namespace Quavilor.ValnoRia.Analytics.Events.Pair
{
    public class ManageYourRegisteredDevicesEventLog : PairEventLog
    {
        private const string ManageYourRegisteredDevicesEventId = "1012";

        public ManageYourRegisteredDevicesEventLog() : base(ManageYourRegisteredDevicesEventId)
        {
        }
    }
}
