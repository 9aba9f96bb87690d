// Stand-in for the analytics SDK's sender: the service is not rebuilt, so each event given to
// LogAsync is recorded as a line of Analytics.log in the app data folder and answered with Success.
using System.Linq;
using System.Threading.Tasks;
using QuavilorAnalyticsCommon.Domain.Entities;
using Windows.Foundation.Diagnostics;

namespace QuavilorAnalyticsCommon.Domain.Base
{
    public enum SAStatusCodes
    {
        Success
    }

    public class BaseCommunicationResponse
    {
        public BaseCommunicationResponse(SAStatusCodes status, string message)
        {
            Status = status;
            Message = message;
        }

        public SAStatusCodes Status { get; }
        public string Message { get; }
    }

    public abstract class BaseCommunication<T> where T : BaseCommunication<T>, new()
    {
        public static T Instance { get; } = new T();

        public Task<BaseCommunicationResponse> LogAsync(EventLog eventLog)
        {
            Record("Event " + eventLog.EventId + ", screen " + eventLog.ScreenName
                + string.Concat(eventLog.CustomDimension.Data.Select(entry => ", " + entry.Key + " = " + entry.Value))
                + (eventLog.EventValue == null ? "" : ", value " + eventLog.EventValue));
            return Task.FromResult(new BaseCommunicationResponse(SAStatusCodes.Success, "recorded"));
        }

        protected static void Record(string line)
        {
            using (var channel = new LoggingChannel("Analytics", null))
            {
                channel.LogMessage(line);
            }
        }
    }
}
