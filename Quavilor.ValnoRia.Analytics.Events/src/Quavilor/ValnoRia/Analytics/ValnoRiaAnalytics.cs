/*
 * Static gateway that sends event objects to the analytics SDK. Initialize configures the SDK and
 * records its status; Log hands each event to one shared queue, and the queued work checks the
 * argument and the status before writing a local log line and sending the event. Every send
 * response overwrites the shared status, which gates all later sends.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Quavilor.Foundation.Diagnostics;
using Quavilor.ValnoRia.Analytics.Events;
using Quavilor.Threading;
using QuavilorAnalyticsCommon.Domain.Base;
using QuavilorAnalyticsCommon.Domain.Entities;
using QuavilorAnalyticsSDK;

namespace Quavilor.ValnoRia.Analytics
{
    public class ValnoRiaAnalytics
    {
        /// <summary>
        /// Shared by every Log call, so every send goes through this one queue.
        /// </summary>
        private static TaskQueue logQueue = new TaskQueue(1);
        private const string ValnoRiaTrackingId = "YOUR-TRACKING-ID";
        private const string ValnoRiaProductId = "YOUR-PRODUCT-ID";
        /// <summary>
        /// Starts as Success, so events logged before Initialize are still sent; once Initialize or
        /// any send stores another status, later events are skipped until a Success status is
        /// stored again, which among these methods only Initialize can do.
        /// </summary>
        private static SAStatusCodes quavilorAnalyticsStatus = SAStatusCodes.Success;

        public static void Initialize()
        {
            BaseCommunicationResponse response = QuavilorAnalytics.Initialize(
                new QuavilorAnalyticsConfig(ValnoRiaTrackingId, ValnoRiaProductId));
            quavilorAnalyticsStatus = response.Status;
            LogManager.Instance.Write($"status : {response.Status}, Message : {response.Message}");
        }

        /// <summary>
        /// Cannot be awaited, so callers do not learn when or whether the event was sent.
        /// </summary>
        public static async void Log(ValnoRiaEventLog valnoRiaEventLog)
        {
            LogManager.Instance.Write("(+)");
            await QueueLog(valnoRiaEventLog);
        }

        private static async Task QueueLog(ValnoRiaEventLog valnoRiaEventLog)
        {
            await logQueue.Enqueue(() => { return LogAsync(valnoRiaEventLog); });
        }

        private static async Task LogAsync(ValnoRiaEventLog valnoRiaEventLog)
        {
            // This check runs inside the queued task, not at the moment Log is called.
            if (valnoRiaEventLog == null)
            {
                throw new ArgumentNullException(nameof(valnoRiaEventLog));
            }

            if (IsQuavilorAnalyticsAvailable() == false)
            {
                return;
            }

            await SendLogAsync(valnoRiaEventLog);
        }

        private static bool IsQuavilorAnalyticsAvailable()
        {
            LogManager.Instance.Write($"Status : {quavilorAnalyticsStatus}");
            return (quavilorAnalyticsStatus == SAStatusCodes.Success);
        }

        private static async Task SendLogAsync(EventLog eventLog)
        {
            WritePCLogAboutEventLog(eventLog);
            BaseCommunicationResponse response = await BaseCommunication<QuavilorAnalytics>.Instance.LogAsync(eventLog);
            // The assignment inside the interpolation stores the response status as the new shared
            // status before it is written out.
            LogManager.Instance.Write($"Status : {quavilorAnalyticsStatus = response.Status}, Message : {response.Message}");
        }

        private static void WritePCLogAboutEventLog(EventLog eventLog)
        {
            LogManager.Instance.Write(GetScreenNameMessage(eventLog.ScreenName) + GetEventIdMessage(eventLog.EventId) +
                                      GetCustomDimensionMessage(eventLog.CustomDimension) + GetEventValueMessage(eventLog.EventValue));
        }

        private static string GetScreenNameMessage(string screenName)
        {
            return "(+) Screen Name : " + screenName;
        }

        private static string GetEventIdMessage(string eventId)
        {
            return ", Event ID : " + eventId;
        }

        private static string GetCustomDimensionMessage(CustomDimension customDimension)
        {
            // An empty dimension adds nothing; a single entry ("Rotation Status", "1") gives ",
            // CustomDimemsion : [Rotation Status, 1]".
            if (!customDimension.Data.Any())
            {
                return string.Empty;
            }

            var message = ", CustomDimemsion : ";
            foreach (var each in customDimension.Data)
            {
                message += "[" + each.Key + ", " + each.Value + "]";
            }

            return message;
        }

        private static string GetEventValueMessage(string eventValue)
        {
            if (string.IsNullOrEmpty(eventValue))
            {
                return string.Empty;
            }

            return ", Value : " + eventValue;
        }
    }
}
