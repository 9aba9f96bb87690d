/*
 * Fixes screen SF_PC_002 for pairing events; subclasses supply only the event id.
 */
namespace Quavilor.ValnoRia.Analytics.Events.Pair
{
    public abstract class PairEventLog : ValnoRiaEventLog
    {
        private const string PairEventScreenId = "SF_PC_002";

        protected PairEventLog(string eventId) : base(eventId, PairEventScreenId)
        {
        }
    }
}
