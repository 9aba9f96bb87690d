/*
 * Parameterless non-UI event with fixed id 7031; HotspotEnabledEventLog uses the neighbouring id
 * 7030.
 */
namespace Quavilor.ValnoRia.Analytics.Events.NonUI
{
    public class HotspotDisabledEventLog : NonUIEventLog
    {
        private const string HotspotDisabledEventId = "7031";

        public HotspotDisabledEventLog() : base(HotspotDisabledEventId)
        {
        }
    }
}
