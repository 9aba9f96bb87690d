/*
 * Fixes screen SF_PC_012 for registration events; subclasses pass only their event id.
 */
namespace Quavilor.ValnoRia.Analytics.Events.Registration
{
    public abstract class RegistrationEventLog : ValnoRiaEventLog
    {
        private const string RegistrationEventId = "SF_PC_012";

        protected RegistrationEventLog(string eventId) : base(eventId, RegistrationEventId)
        {
        }
    }
}
