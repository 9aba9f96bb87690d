/*
 * Fixes screen SF_PC_101 for every long-press delete-mode event; subclasses pass only their event
 * id.
 */
namespace Quavilor.ValnoRia.Analytics.Events.LongPressDeleteMode
{
    public abstract class LongPressDeleteModeEventLog : ValnoRiaEventLog
    {
        private const string LongPressDeleteModeEventScreenId = "SF_PC_101";

        protected LongPressDeleteModeEventLog(string eventId) : base(eventId, LongPressDeleteModeEventScreenId)
        {
        }
    }
}
