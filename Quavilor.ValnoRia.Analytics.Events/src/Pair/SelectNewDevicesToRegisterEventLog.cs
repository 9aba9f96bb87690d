/*
 * Fixes screen SF_PC_107 for new-device selection events, including ones in the Pair namespace
 * that do not derive from PairEventLog.
 */
namespace Quavilor.ValnoRia.Analytics.Events.Pair
{
    public abstract class SelectNewDevicesToRegisterEventLog : ValnoRiaEventLog
    {
        private const string SelectNewDevicesToRegisterEventScreenId = "SF_PC_107";

        protected SelectNewDevicesToRegisterEventLog(string eventId) : base(eventId, SelectNewDevicesToRegisterEventScreenId)
        {
        }
    }
}
