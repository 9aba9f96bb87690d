/*
 * Intro event with fixed id 1001, recorded under the intro screen id.
 */
namespace Quavilor.ValnoRia.Analytics.Events.Intro
{
    public class IntroStartEventLog : IntroEventLog
    {
        private const string IntroStartEventId = "1001";
        
        public IntroStartEventLog() : base(IntroStartEventId)
        {
        }
    }
}
