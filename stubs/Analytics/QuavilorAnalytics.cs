// Stand-in for the analytics SDK's entry point: Initialize records the configuration in
// Analytics.log in the app data folder and answers Success; events go through BaseCommunication.
using QuavilorAnalyticsCommon.Domain.Base;

namespace QuavilorAnalyticsSDK
{
    public class QuavilorAnalytics : BaseCommunication<QuavilorAnalytics>
    {
        public static BaseCommunicationResponse Initialize(QuavilorAnalyticsConfig config)
        {
            Record("Initialize, tracking id " + config.TrackingId + ", product id " + config.ProductId);
            return new BaseCommunicationResponse(SAStatusCodes.Success, "initialized");
        }
    }

    public class QuavilorAnalyticsConfig
    {
        public QuavilorAnalyticsConfig(string trackingId, string productId)
        {
            TrackingId = trackingId;
            ProductId = productId;
        }

        internal string TrackingId { get; }
        internal string ProductId { get; }
    }
}
