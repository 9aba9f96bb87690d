/*
 * Pins screen SF_PC_001 onto every intro event, so subclasses supply only an event id.
 */
namespace Quavilor.ValnoRia.Analytics.Events.Intro
{
    public abstract class IntroEventLog : ValnoRiaEventLog
    {
        private const string IntroEventScreenId = "SF_PC_001";

        protected IntroEventLog(string eventId) : base(eventId, IntroEventScreenId)
        {
        }
    }
}
