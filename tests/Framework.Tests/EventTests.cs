/*
 * Tests the event aggregator, the awaitable manual reset event and the warning list. The
 * aggregator test traces which subscriptions receive each publish as handlers are removed, first
 * singly and then by message type. It also checks that a handler may publish another message
 * during delivery. The reset event test waits on two events together, and the warning list test
 * counts Updated events across adds and removals and checks the text layout.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using cyviRix.Framework;
using cyviRix.Framework.Events;
using cyviRix.Framework.Interfaces;
using Xunit;
using Aggregator = cyviRix.Framework.EventAggregator.EventAggregator;

namespace Framework.Tests
{
    public class EventTests
    {
        private class Saved : IEventMessage { public string Name; }
        private class Closed : IEventMessage { }

        [Fact]
        public void AggregatorDeliversToSubscribersUntilUnsubscribed()
        {
            var got = new List<string>();
            Action<Saved> first = m => got.Add("1:" + m.Name);
            using (IEventAggregator events = new Aggregator())
            {
                events.Subscribe(first);
                events.Subscribe<Saved>(m => got.Add("2:" + m.Name));
                events.Subscribe<Closed>(m => got.Add("closed"));
                events.Publish(new Saved { Name = "a" });
                // Removes only the handler held in first; the other Saved lambda stays, so b
                // reaches handler 2 only.
                events.UnSubscribe(first);
                events.Publish(new Saved { Name = "b" });
                // Clears every subscription except those for Closed, so c reaches no one while
                // Closed is still delivered.
                events.ClearAllSubscriptions(new[] { typeof(Closed) });
                events.Publish(new Saved { Name = "c" });
                events.Publish(new Closed());
                // Publishing a null message throws ArgumentNullException.
                Assert.Throws<ArgumentNullException>(() => events.Publish<Saved>(null));
            }
            Assert.Equal(new[] { "1:a", "2:a", "2:b", "closed" }, got);

            using (IEventAggregator events = new Aggregator())
            {
                // A message published from inside a handler is delivered to the Saved subscribers.
                events.Subscribe<Closed>(m => events.Publish(new Saved { Name = "published by a subscriber" }));
                events.Subscribe<Saved>(m => got.Add(m.Name));
                events.Publish(new Closed());
            }
            Assert.Equal("published by a subscriber", got[got.Count - 1]);
        }

        [Fact]
        public void ResetEventReleasesWaitersOnSet()
        {
            var one = new AsyncManualResetEvent(false);
            var two = new AsyncManualResetEvent(true);
            // WaitAll completes only when both events are set; two starts set, so the wait depends
            // on one alone.
            var all = AsyncManualResetEvent.WaitAll(one, two);
            Assert.False(all.Wait(50));
            one.Set();
            Assert.True(all.Wait(5000));
            // After Reset, waits block again until the next Set.
            two.Reset();
            Assert.False(two.Wait().Wait(50));
            two.Set();
        }

        [Fact]
        public void WarningListCollectsAndReportsWarnings()
        {
            using (var warnings = new WarningList())
            {
                int updates = 0;
                warnings.Updated += (s, e) => updates++;
                var id = Guid.NewGuid();
                warnings.AddWarningHeader("Chart", "Chart warnings:");
                warnings.AddWarning("Chart", id, "Allergy unknown");
                warnings.AddWarning("Billing", "No insurance");
                Assert.Equal("Allergy unknown", warnings.GetWarning("Chart", id));
                // The header comes first, then its warnings indented by five spaces and a blank
                // line after the group, then the warning of the group that has no header.
                Assert.Equal("Chart warnings:" + Environment.NewLine + "     Allergy unknown" + Environment.NewLine + Environment.NewLine
                             + "No insurance" + Environment.NewLine, warnings.ToString());
                // A null text removes that warning, and with Billing removed no warnings remain.
                warnings.AddWarning("Chart", id, null);
                warnings.RemoveWarning("Billing");
                Assert.False(warnings.HasWarnings);
                // One Updated per call: the header, the two adds, the null add and the removal.
                Assert.Equal(5, updates);
            }
        }
    }
}
