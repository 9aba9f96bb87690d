/*
 * Parameterless event 9028 recorded under the new-device selection screen SF_PC_107 with no data.
 */
namespace Quavilor.ValnoRia.Analytics.Events.Pair
{
    public class PairBackButtonEventLog : SelectNewDevicesToRegisterEventLog
    {
        private const string PairBackButtonEventId = "9028";

        public PairBackButtonEventLog() : base(PairBackButtonEventId)
        {
        }
    }
}
