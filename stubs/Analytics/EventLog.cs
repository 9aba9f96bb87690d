// Stand-in for the analytics SDK's event entities: an event's ids, value and custom dimension as
// the Quavilor.ValnoRia.Analytics.Events events set them and the stand-in sender reads them.
using System.Collections.Generic;

namespace QuavilorAnalyticsCommon.Domain.Entities
{
    public class EventLog
    {
        public string EventId { get; private set; }
        public string ScreenName { get; private set; }
        public string EventValue { get; private set; }
        public CustomDimension CustomDimension { get; private set; } = new CustomDimension();

        public void SetEventId(string eventId)
        {
            EventId = eventId;
        }

        public void SetScreenName(string screenName)
        {
            ScreenName = screenName;
        }

        public void SetEventValue(string eventValue)
        {
            EventValue = eventValue;
        }

        public void SetCustomDimension(CustomDimension customDimension)
        {
            CustomDimension = customDimension;
        }
    }

    public class CustomDimension
    {
        public Dictionary<string, string> Data { get; } = new Dictionary<string, string>();

        public CustomDimension AddEntry(string key, string value)
        {
            Data[key] = value;
            return this;
        }
    }
}
