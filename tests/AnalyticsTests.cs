using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Quavilor.Threading;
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

            for (var i = 0; i < 100 && !(File.Exists(analyticsLog) && File.ReadAllText(analyticsLog).Contains("Event 7100")); i++)
            {
                Thread.Sleep(50);
            }

            var log = File.ReadAllText(analyticsLog);
            Assert.Contains("Initialize, tracking id YOUR-TRACKING-ID, product id YOUR-PRODUCT-ID", log);
            Assert.Contains("Event 7100, screen SF_PC_016, Connection Type and Method = TabToPC_WiFi", log);
        }

        [Fact]
        public async Task TaskQueueOfOneRunsTheNextJobOnlyAfterTheRunningOneCompletes()
        {
            var queue = new TaskQueue(1);
            var steps = new List<string>();
            var gate = new TaskCompletionSource<bool>();

            var first = queue.Enqueue(async () => { steps.Add("first starts"); await gate.Task; steps.Add("first ends"); });
            var second = queue.Enqueue(() => { steps.Add("second runs"); return Task.CompletedTask; });

            Assert.False(first.IsCompleted);
            Assert.Equal(new[] { "first starts" }, steps);

            gate.SetResult(true);
            await Task.WhenAll(first, second);
            Assert.Equal(new[] { "first starts", "first ends", "second runs" }, steps);
        }
    }
}
