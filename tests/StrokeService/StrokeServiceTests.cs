/*
 * Checks the stroke service host's jobs through the shared StrokeServiceHost fixture: one host
 * process with three subscribed apps for the whole class. The constructor calls Reset before each
 * test, which resubscribes the apps and drains what earlier tests left. Each test drives its own
 * pen serial, so Next(pen) passes over events of other tests or programs. Sync and WaitUntilPlayed
 * mark the point by which everything sent earlier has arrived. StrokeServiceStartTests starts its
 * own hosts to check what happens at startup and restart.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using StrokeServiceLib.DataAccessLayer.Domain;
using StrokeServiceLib.Domain;
using Xunit;

namespace Tests.StrokeService
{
    // The jobs of the stroke service, run as users run them: the host under mono, the pen played on the driver
    // stand-ins through the host's input, the apps subscribed through StrokeServiceProxy over loopback.
    public class StrokeServiceTests : IClassFixture<StrokeServiceHost>
    {
        private readonly StrokeServiceHost host;

        public StrokeServiceTests(StrokeServiceHost host)
        {
            this.host = host;
            // Without the reset, an app sent away by an earlier test would stay unsubscribed, and
            // its stale events would break the next assertions.
            host.Reset();
        }

        /// <summary>
        /// Each read waits up to five seconds; a missing event shows up as null in the array, so
        /// the comparison fails instead of hanging.
        /// </summary>
        private static string[] Take(Client client, string pen, int count)
        {
            return Enumerable.Range(0, count).Select(i => client.Next(pen)).ToArray();
        }

        /// <summary>
        /// An empty driver prefix plays on the default driver, which reports DP_PEN_TYPE_NEO1.
        /// "legacy " with its trailing space makes lines like "legacy connect ...", which report
        /// Legacy.
        /// </summary>
        [Theory]
        [InlineData("", "DP_PEN_TYPE_NEO1")]
        [InlineData("legacy ", "Legacy")]
        public void SubscriberGetsTheLivePenFromTheDriver(string driver, string penType)
        {
            // The type in the serial keeps the two cases on different pens.
            string pen = "T-live-" + penType;
            this.host.Play($"{driver}connect {pen} ADP_601 7");
            this.host.Play($"{driver}down {pen}");
            this.host.Play($"{driver}coord {pen} 1.2.3.4 10 20 120");
            this.host.Play($"{driver}up {pen}");

            // The force played as 120 arrives as 100, the same mapping the inbound test's table
            // records.
            Assert.Equal(new[] { $"connected {pen} {penType} ADP_601 7", $"down {pen}", $"coord {pen} 1.2.3.4 10 20 100", $"up {pen}" }, Take(this.host.App, pen, 4));
        }

        [Fact]
        public void ProducerDoesNotGetItsOwnEvents()
        {
            // Call reaches the contract's PenDown through reflection on the producer's own
            // session; the last argument names the producer.
            this.host.Producer.Call("PenDown", "T-produced", "remote", 1UL, (byte)1, "", false, (byte)0, (byte)0, (byte)0, false, StrokeServiceHost.Prefix + "producer");
            this.host.Producer.Call("PenUp", "T-produced", "remote", 2UL, (byte)1, false, StrokeServiceHost.Prefix + "producer");

            Assert.Equal(new[] { "down T-produced", "up T-produced" }, Take(this.host.App, "T-produced", 2));
            // After Sync, everything the service sent the producer has arrived, so a zero wait
            // that returns null shows no echo was sent.
            this.host.Sync(this.host.Producer);
            Assert.Null(this.host.Producer.Next("T-produced", 0));
        }

        /// <summary>
        /// Each row gives the page, the force played and the force expected, or null when the
        /// coordinate must be dropped. Pages 1582.21.0.0 and 1582.21.99.99 are dropped; 1582.22.0.0
        /// passes. Forces map 90 to 0, 120 to 100 and 200 to 128.
        /// </summary>
        [Theory]
        [InlineData("1.2.3.4", 90, "0")]
        [InlineData("1.2.3.4", 120, "100")]
        [InlineData("1.2.3.4", 200, "128")]
        [InlineData("1582.21.0.0", 120, null)]
        [InlineData("1582.21.99.99", 120, null)]
        [InlineData("1582.22.0.0", 120, "100")]
        public void InboundCoordinatesAreNormalisedAndWallPagesDropped(string page, byte force, string expectedForce)
        {
            this.host.Producer.Call("PenDown", "T-inbound", "remote", 1UL, (byte)1, "", false, (byte)0, (byte)0, (byte)0, false, StrokeServiceHost.Prefix + "producer");
            this.host.Producer.Call("NewCoordinate", "T-inbound", "remote", 2UL, page, 3, 4, (byte)1, force, StrokeServiceHost.Prefix + "producer");
            this.host.Producer.Call("PenUp", "T-inbound", "remote", 3UL, (byte)1, false, StrokeServiceHost.Prefix + "producer");

            Assert.Equal("down T-inbound", this.host.App.Next("T-inbound"));
            // For a dropped page, the event after down must be up.
            if (expectedForce != null)
            {
                Assert.Equal($"coord T-inbound {page} 3 4 {expectedForce}", this.host.App.Next("T-inbound"));
            }
            Assert.Equal("up T-inbound", this.host.App.Next("T-inbound"));
        }

        [Fact]
        public void SubscriberThatWasAwayGetsTheStoredEventsInOrderThenTheyAreDeleted()
        {
            // SendAway first plays a battery of 100 for this pen, which is stored for Away.
            // Together with the four events below, that makes five stored events.
            this.host.SendAway("T-away");
            this.host.Play("down T-away");
            this.host.Play("coord T-away 1.2.3.4 1 1 120");
            this.host.Play("coord T-away 1.2.3.4 2 2 130");
            this.host.Play("up T-away");
            Assert.Equal("up T-away", Take(this.host.App, "T-away", 4)[3]);
            // App has seen all four events, but Sync makes sure the service has also stored them
            // before the count is taken.
            this.host.Sync(this.host.App);
            Assert.Equal(5, StrokeServiceHost.StoredEvents("away"));

            // There is no Sync here, so the replay is read as it arrives, oldest first.
            this.host.Away.Proxy.Subscribe();

            var expected = new[] { "capacity T-away 100", "down T-away", "coord T-away 1.2.3.4 1 1 100", "coord T-away 1.2.3.4 2 2 128", "up T-away" };
            Assert.Equal(expected, Take(this.host.Away, "T-away", 5));
            this.host.Sync(this.host.Away);
            Assert.Null(this.host.Away.Next("T-away", 0));
            // Once replayed, the stored events are deleted.
            Assert.Equal(0, StrokeServiceHost.StoredEvents("away"));
        }

        [Fact]
        public void AppThatVanishedStopsNoOtherAndItsEventsAreKept()
        {
            // Subscribe syncs first, so the app is fully connected before it vanishes.
            var vanished = this.host.Subscribe(new Client(StrokeServiceHost.Prefix + "vanished", this.host.Address));
            vanished.Dispose();
            // The service finds the app gone only when a send to it fails (a one-way send to the closed connection may
            // still pass), so another pen's disconnects, stored at once, are played until one is kept for the app.
            for (int i = 0; i < 40 && StrokeServiceHost.StoredEvents("vanished") == 0; i++)
            {
                this.host.Play("disconnect T-vanished-probe");
                this.host.Sync(this.host.App);
            }
            // Stored probe disconnects show that the service has marked the app gone; the two
            // events below must then be stored on top of them.
            int probes = StrokeServiceHost.StoredEvents("vanished");
            this.host.Play("down T-vanished");
            this.host.Play("up T-vanished");

            Assert.Equal(new[] { "down T-vanished", "up T-vanished" }, Take(this.host.App, "T-vanished", 2));
            this.host.Sync(this.host.App);
            // App still received both events, and the vanished app's store grew by exactly two.
            Assert.Equal(probes + 2, StrokeServiceHost.StoredEvents("vanished"));
        }

        [Fact]
        public void OldEventsArePurgedWhenTheServiceStarts()
        {
            // The fixture stored one event six days old and one current event before starting the
            // host; only the old one must be gone.
            using (var store = StrokeServiceHost.OpenStore())
            {
                Assert.Null(store.Find<PenEvent>(this.host.OldEvent.Id));
                Assert.NotNull(store.Find<PenEvent>(this.host.RecentEvent.Id));
            }
        }

        [Fact]
        public void ConnectedPenInfoIsStoredAndRequestPenInfoAnswersFromTheStore()
        {
            // The extra fields are kept and come back in the info answer. In the Client's format,
            // 9 lands in the vid position and 7 in the pid position.
            this.host.Play("connect T-info ADP_601 7 rv1 hw1 sw1 bt1 9");
            Assert.StartsWith("connected T-info", this.host.App.Next("T-info"));
            using (var store = StrokeServiceHost.OpenStore())
            {
                Assert.Equal("ADP_601", store.Find<PenInfo>("T-info").ProductName);
            }

            this.host.App.Proxy.RequestPenInfo("T-info");
            // Every field after the product, including rv1 and the serial as the real name, comes
            // from what the connect stored.
            Assert.Equal("info T-info ADP_601 rv1 T-info hw1 sw1 bt1 9 7", this.host.App.Next("T-info"));
        }

        [Fact]
        public void RemainingBatteryCapacityIsAskedOfThePen()
        {
            this.host.Play("connect T-battery ADP_601 7");
            // The battery is played before the request, so the pen answers 42.
            this.host.Play("battery T-battery 42");
            Assert.StartsWith("connected T-battery", this.host.App.Next("T-battery"));

            this.host.App.Proxy.RequestRemainingBatteryCapacity("T-battery");
            Assert.Equal("capacity T-battery 42", this.host.App.Next("T-battery"));
        }

        [Fact]
        public void BatteryAndDecodingStatusAreRelayedButNotStored()
        {
            this.host.SendAway("T-status");
            var played = new[] { "warning T-status", "critical T-status", "decoding T-status 2", "opmode T-status 1", "down T-status", "up T-status" };
            foreach (string line in played)
            {
                this.host.Play(line);
            }
            // All six events reach App live.
            Assert.Equal(played, Take(this.host.App, "T-status", 6));

            this.host.Away.Proxy.Subscribe();
            // Only capacity, down and up were stored for Away; warning, critical, decoding and
            // opmode were not. Capacity comes from SendAway's battery line.
            Assert.Equal(new[] { "capacity T-status 100", "down T-status", "up T-status" }, Take(this.host.Away, "T-status", 3));
            this.host.Sync(this.host.Away);
            Assert.Null(this.host.Away.Next("T-status", 0));
        }

        [Fact]
        public void UnsubscribedAppGetsNoMoreEvents()
        {
            this.host.SendAway("T-unsubscribed");
            this.host.Play("down T-unsubscribed");

            Assert.Equal("down T-unsubscribed", this.host.App.Next("T-unsubscribed"));
            // The short wait keeps the test quick; any event arriving within 300 ms would fail it.
            Assert.Null(this.host.Away.Next("T-unsubscribed", 300));
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void RegisteredAppStartsWhenAPenFirstWritesInItsRangeWhileUnlocked(bool unlocked)
        {
            // Each theory case uses its own script and marker file.
            string target = Path.Combine(Path.GetTempPath(), $"galrotix-autostart-{unlocked}.sh");
            File.Delete(target + ".ran");
            try
            {
                // The script writes its marker at its own path with ".ran" appended.
                File.WriteAllText(target, "#!/bin/sh\necho > \"$0.ran\"\n");
                Process.Start("chmod", $"+x \"{target}\"").WaitForExit();
                this.host.Play(unlocked ? "unlock" : "lock");
                this.host.Play("connect T-autostart ADP_601 7");
                Assert.StartsWith("connected T-autostart", this.host.App.Next("T-autostart"));
                this.host.App.Call("RegisterForAutoStart", "100.1.0.0", "100.1.9.9", "galrotix-autostart", target, "");
                // Answered once the registration before it on the same session is done.
                this.host.App.Proxy.RequestRemainingBatteryCapacity("T-autostart");
                Assert.StartsWith("capacity T-autostart", this.host.App.Next("T-autostart"));

                this.host.Play("down T-autostart");
                this.host.Play("coord T-autostart 100.1.2.3 1 1 120");
                this.host.Play("up T-autostart");
                // Unlocking after the stroke checks that a stroke written while locked does not
                // start the app later.
                this.host.Play("unlock");
                Assert.Equal("up T-autostart", Take(this.host.App, "T-autostart", 3)[2]);

                bool ran = false;
                // It polls up to five seconds when the app is expected to start, and only half a
                // second to confirm that it did not.
                for (int i = 0; i < (unlocked ? 50 : 5) && !ran; i++)
                {
                    Thread.Sleep(100);
                    ran = File.Exists(target + ".ran");
                }
                Assert.Equal(unlocked, ran);
            }
            finally
            {
                File.Delete(target);
                File.Delete(target + ".ran");
            }
        }
    }

    // The host has the service, with its driver handlers, from its start: nothing waits for an app's first call.
    public class StrokeServiceStartTests
    {
        [Fact]
        public void EventsPlayedRightAfterTheStartAreKeptForAKnownAppAndReplayedWhenItSubscribes()
        {
            // Without apps, "app" is only a stored subscriber, so events played now are kept for
            // it.
            using (var host = new StrokeServiceHost(apps: false))
            {
                host.Play("connect T-early ADP_601 7");
                host.Play("down T-early");
                host.Play("coord T-early 1.2.3.4 10 20 120");
                host.Play("up T-early");
                // This makes sure the host has read all four lines before the app subscribes.
                host.WaitUntilPlayed();

                using (var app = new Client(StrokeServiceHost.Prefix + "app", host.Address))
                {
                    app.Proxy.Subscribe();
                    var expected = new[] { "connected T-early DP_PEN_TYPE_NEO1 ADP_601 7", "down T-early", "coord T-early 1.2.3.4 10 20 100", "up T-early" };
                    Assert.Equal(expected, Enumerable.Range(0, 4).Select(i => app.Next("T-early")).ToArray());
                }
            }
        }

        [Fact]
        public void SubscribedAppIsSubscribedAgainWhenTheHostRestarts()
        {
            // There is no using here, because the host is disposed partway through and replaced.
            var host = new StrokeServiceHost(apps: false);
            // The second host reuses the same address so that the still-open client can reach it.
            string address = host.Address.Replace("/ISubscribe", "");
            using (var app = new Client(StrokeServiceHost.Prefix + "app", host.Address))
            {
                host.Subscribe(app);
                host.Dispose();
                using (host = new StrokeServiceHost(false, address))
                {
                    host.Play("down T-restart");
                    host.Play("up T-restart");

                    // The long wait gives the client time to subscribe again to the restarted
                    // host.
                    Assert.Equal("down T-restart", app.Next("T-restart", 20000));
                    Assert.Equal("up T-restart", app.Next("T-restart"));
                }
            }
        }
    }
}
