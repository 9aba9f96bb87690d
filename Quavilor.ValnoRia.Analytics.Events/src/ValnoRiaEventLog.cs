/*
 * Base for the screen-specific event classes; its constructor stores the given event id and screen
 * name on EventLog.
 */
using QuavilorAnalyticsCommon.Domain.Entities;

namespace Quavilor.ValnoRia.Analytics.Events
{
    public abstract class ValnoRiaEventLog : EventLog
    {
        protected const string ScreenIdPrefix = "SF_PC_";

        protected ValnoRiaEventLog(string eventId, string screenName)
        {
            base.SetEventId(eventId);
            base.SetScreenName(screenName);
        }
    }
}
