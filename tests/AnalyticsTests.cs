/*
 * Checks that an event logged right after initializing analytics reaches the service with its
 * screen and connection dimension, by reading what the service writes to Analytics.log in the
 * shared test folder.
 */
using System.IO;
using System.Threading;
using Quavilor.ValnoRia.Analytics;
using Quavilor.ValnoRia.Analytics.Events.NonUI;
using Xunit;

namespace Tests
{
    public class AnalyticsTests
    {
        [Fact]
        public void EventLoggedAfterInitializeReachesTheServiceWithItsDimensions()
        {
            var analyticsLog = Path.Combine(TestData.Folder, "Analytics.log");

            ValnoRiaAnalytics.Initialize();
            ValnoRiaAnalytics.Log(new HandshakeEventLog().AddConnectionTypeAndMethod(NonUIEventLog.TabletToPC, NonUIEventLog.WiFi));

            // The event line can appear after Log returns, so the file is polled up to 100 times
            // at 50 ms, about 5 s; if it never appears, the reads below still run and the
            // assertions report the failure.
            for (var i = 0; i < 100 && !(File.Exists(analyticsLog) && File.ReadAllText(analyticsLog).Contains("Event 7100")); i++)
            {
                Thread.Sleep(50);
            }

            var log = File.ReadAllText(analyticsLog);
            Assert.Contains("Initialize, tracking id YOUR-TRACKING-ID, product id YOUR-PRODUCT-ID", log);
            Assert.Contains("Event 7100, screen SF_PC_016, Connection Type and Method = TabToPC_WiFi", log);
        }
    }
}
