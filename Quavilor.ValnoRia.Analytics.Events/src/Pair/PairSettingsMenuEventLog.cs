/*
 * Event 9047 recorded under screen SF_PC_107 through SelectNewDevicesToRegisterEventLog, with no
 * data attached.
 */
namespace Quavilor.ValnoRia.Analytics.Events.Pair
{
    public class PairSettingsMenuEventLog : SelectNewDevicesToRegisterEventLog
    {
        private const string PairSettingsMenuEventId = "9047";

        public PairSettingsMenuEventLog() : base(PairSettingsMenuEventId)
        {
        }
    }
}
