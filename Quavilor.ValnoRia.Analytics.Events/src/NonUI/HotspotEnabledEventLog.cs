/*
 * Parameterless non-UI event with fixed id 7030; HotspotDisabledEventLog uses 7031.
 */
namespace Quavilor.ValnoRia.Analytics.Events.NonUI
{
    public class HotspotEnabledEventLog : NonUIEventLog
    {
        private const string HotspotEnableEventId = "7030";

        public HotspotEnabledEventLog() : base(HotspotEnableEventId)
        {
        }
    }
}
