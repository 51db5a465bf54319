/*
 * Every test in the PenServer collection shares one PenServerFixture, which starts the server
 * once, and its long-lived TestClient, which records every event from the collection's start. A
 * test switches pens on with TestPen, drives a SollaTroManagerClient and then waits on the
 * recorded events. Each TestPen.On draws a new address from a counter, so filtering events by pen
 * keeps out those of earlier tests. Disposing a pen switches it off. Pens that start paired are
 * waited on until Authenticated before their dots are played.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using TelroFen;
using TelroFen.Client;
using Xunit;

namespace Tests.PenServer
{
    /// <summary>
    /// The pen server's jobs, each through a SollaTroManagerClient over loopback, with the pen
    /// stand-in playing the pens. Each test plays its own pens; the collection's client sees them all.
    /// </summary>
    [Collection("PenServer")]
    public class PenServerTests
    {
        private readonly PenServerFixture _server;
        /// <summary>
        /// The fixture's client, shared by every test; its event list only grows, so Next and
        /// Events return the first match for the given pen, not the first since the test began.
        /// </summary>
        private readonly TestClient _client;

        public PenServerTests(PenServerFixture server)
        {
            _server = server;
            _client = server.Client;
        }

        [Fact]
        public void The_client_starts_the_server_which_logs_to_its_log_folder()
        {
            // ServerProcessIds finds processes by the fixture's port in their environment, so only
            // this fixture's server counts.
            Assert.NotEmpty(_server.ServerProcessIds());
            Assert.Contains("SollaTroServer listening on", File.ReadAllText(TestClient.LogFile));
        }

        [Fact]
        public void ScanForPens_reports_the_pens_in_range()
        {
            using (var pen = TestPen.On("v2"))
            {
                // The pen converts implicitly to its address string; Scan waits for a
                // ScanningCompleted that lists that address.
                var device = _client.Scan(pen);
                Assert.Equal((PenDevice.PenType.NeoLAB, false), (device.Type, device.Remembered));
                // With a null pen every recorded scan event matches, so index 0 is the first ever
                // recorded and must be the start rather than a completion.
                Assert.Equal("ScanningStarted", _client.Events(null, 1, "ScanningStarted", "ScanningCompleted")[0].Name);
            }
        }

        [Fact]
        public void PairWithPenAsync_pairs_and_connects_a_scanned_pen()
        {
            using (var pen = TestPen.On("v1"))
            {
                _client.Scan(pen);
                // Wait returns false on timeout, so pairing must finish within fifteen seconds.
                Assert.True(_client.Client.PairWithPenAsync(pen).Wait(TestClient.Timeout));

                Assert.Equal("NWP-F110", _client.Next<ConnectedEventArgs>(pen, "Connected").ModelName);
                _client.Next<PenEventArgs>(pen, "Authenticated");
                Assert.Contains(pen.Address, _client.Client.ConnectedPens);
                Assert.Contains("paired=True", pen.Play("show"));
            }
        }

        [Fact]
        public void A_paired_pen_connects_and_its_dots_reach_every_client_in_order()
        {
            // The second client is started before the pen is switched on, so both clients see it
            // from Connected onwards.
            using (var second = TestClient.Start())
            using (var pen = TestPen.On("v1 paired"))
            {
                _client.Next<PenEventArgs>(pen, "Authenticated");
                // Each dot is "x,y,force"; the fourth part of the address is the page, so these
                // three dots are on page 1 and the next two on page 2.
                pen.Play("dots 3.27.1.1 1,1,10 2,2,20 3,3,30");
                pen.Play("dots 3.27.1.2 4,4,40 5,5,50");

                foreach (var client in new[] { _client, second })
                {
                    Assert.Equal(new[] { "Connected", "Authenticated" }, client.Events(pen, 2, "Connected", "Authenticated").Select(e => e.Name));
                    // Each dot becomes "page:x", e.g. "1:1" for the first dot of 3.27.1.1.
                    var dots = client.All<DotReceivedEventArgs>(pen, 5, "DotReceived").Select(e => $"{e.Dot.Page}:{e.Dot.X}");
                    Assert.Equal(new[] { "1:1", "1:2", "1:3", "2:4", "2:5" }, dots);
                }
            }
        }

        [Theory]
        [InlineData("v1", "PEN_DOWN 1 0.25,PEN_MOVE 2 0.5,PEN_UP 3 1")]
        [InlineData("v2", "PEN_DOWN 2 0.5,PEN_UP 3 1")]
        public void Dot_force_is_scaled_by_the_pens_maximum_and_a_V2_pens_first_dot_lends_its_type_to_the_next(string protocol, string expected)
        {
            // With maxforce=400 a force of 100 becomes 0.25, 200 becomes 0.5 and 400 becomes 1. A
            // V1 pen yields all three dots. A V2 pen yields two: its first dot (x 1) is not
            // delivered but gives PEN_DOWN to the second (x 2, 0.5).
            using (var pen = TestPen.On($"{protocol} paired maxforce=400"))
            {
                _client.Next<PenEventArgs>(pen, "Authenticated");
                pen.Play("dots 3.27.1.1 1,1,100 2,2,200 3,3,400");

                // The count comes from the expected string, so V1 waits for three dots and V2 for
                // two.
                var dots = _client.All<DotReceivedEventArgs>(pen, expected.Split(',').Length, "DotReceived");
                Assert.Equal(expected, string.Join(",", dots.Select(e => $"{e.Dot.DotType} {e.Dot.X} {e.Dot.Force}")));
            }
        }

        [Fact]
        public void A_client_that_joins_later_learns_of_the_pen_and_gets_its_status_and_battery_alarm()
        {
            using (var pen = TestPen.On("v2 paired"))
            {
                _client.Next<PenEventArgs>(pen, "Authenticated");
                using (var late = TestClient.Start())
                {
                    // The late client starts after the pen is authenticated but still gets a
                    // Connected event for it.
                    late.Next<ConnectedEventArgs>(pen, "Connected");

                    late.Client.RequestPenStatus(pen);
                    var status = late.Next<PenStatusReceivedEventArgs>(pen, "PenStatusReceived");
                    Assert.Equal((100, 10, 0), (status.Battery, status.PasswordMaxRetryCount, status.PasswordRetryCount));

                    pen.Play("battery 7");
                    Assert.Equal(7, late.Next<BatteryAlarmReceivedEventArgs>(pen, "BatteryAlarmReceived").Battery);
                }
            }
        }

        [Theory]
        [InlineData("0000", "Authenticated")]
        [InlineData("1234", "PasswordRequested 5 of 10")]
        public void A_pen_password_is_tried_as_0000_for_the_first_half_of_the_retries_before_clients_are_asked(string password, string expected)
        {
            using (var pen = TestPen.On($"v2 paired password={password}"))
            {
                // Whichever comes first decides: 0000 as the password authenticates directly. For
                // 1234 the request reports 5 retries used of 10, the first half having been spent
                // trying 0000.
                var first = _client.Events(pen, 1, "Authenticated", "PasswordRequested")[0];
                var request = first.Args as PasswordRequestedEventArgs;
                Assert.Equal(expected, request == null ? first.Name : $"{first.Name} {request.RetryCount} of {request.ResetCount}");
            }
        }

        [Fact]
        public void RegisterPattern_sets_the_listening_area_of_connected_pens_one_entry_per_section_and_owner()
        {
            using (var client = TestClient.Start())
            using (var pen = TestPen.On("v2 paired"))
            using (var v1 = TestPen.On("v1 paired"))
            {
                client.Next<PenEventArgs>(pen, "Authenticated");
                client.Next<PenEventArgs>(v1, "Authenticated");

                // The two calls for section 3, owner 27, the second with 5 as well, leave one
                // entry, shown as 3.27.-1.
                client.Client.RegisterPattern(3, 27);
                client.Client.RegisterPattern(3, 27, 5);
                client.Client.RegisterPattern(5, 1);
                Assert.EndsWith("area=3.27.-1,5.1.-1", pen.Play("show"));

                // Dots on 4.1 lie outside the area and never arrive. As on every V2 pen, the first
                // 5.1 dot (x 3) only lends its type, so the first dot received has x 4.
                pen.Play("dots 4.1.1.1 1,1,100 2,2,100");
                pen.Play("dots 5.1.1.1 3,3,100 4,4,100");
                Assert.Equal(4, client.Next<DotReceivedEventArgs>(pen, "DotReceived").Dot.X);

                // Another client's pattern is added to the area that this client's patterns set.
                _client.Client.RegisterPattern(6, 2);
                // The area is read from the V1 pen as well, so registration reaches every
                // connected pen, and the shared client's 6.2 entry is added after this client's.
                Assert.EndsWith("area=3.27.-1,3.27.-1,5.1.-1,6.2.-1", v1.Play("show"));

                // RegisterPattern with no arguments opens the area to every page.
                client.Client.RegisterPattern();
                Assert.EndsWith("area=all", pen.Play("show"));
            }
        }

        [Fact]
        public void Offline_notes_are_listed_and_downloaded_with_progress_and_strokes()
        {
            using (var pen = TestPen.On("v2"))
            {
                // The pen is not yet paired, so these three pages stay stored on it as offline
                // data.
                pen.Play("dots 3.27.8.1 1,1,100 2,2,200");
                pen.Play("dots 3.27.8.2 3,3,300");
                pen.Play("dots 3.27.9.1 4,4,400");
                _client.Scan(pen);
                Assert.True(_client.Client.PairWithPenAsync(pen).Wait(TestClient.Timeout));
                _client.Next<PenEventArgs>(pen, "Authenticated");

                _client.Client.RequestOfflineDataList(pen);
                var list = _client.Next<OfflineDataListReceivedEventArgs>(pen, "OfflineDataListReceived");
                Assert.Equal(new[] { "3.27.8.1", "3.27.8.2", "3.27.9.1" }, list.Addresses.Select(a => a.ToString()));

                // Only note 8 is requested: page 1 with two dots and page 2 with one. Progress
                // counts dots, so it reads 2/3, then 3/3, and six events arrive in all.
                _client.Client.RequestOfflineData(pen, 3, 27, 8, null, true);
                var download = _client.Events(pen, 6, "OfflineDataDownloadStarted", "OfflineDataDownloadProgressChanged", "OfflineDataReceived", "OfflineDataDownloadFinished");
                // Progress becomes done/total, received strokes the dot count of their single
                // stroke, the final result its boolean, and the start event "Started".
                Assert.Equal("Started,2/3,2 dots,3/3,1 dots,True", string.Join(",", download.Select(e =>
                    e.Args is ProgressChangeEventArgs p ? $"{p.AmountDone}/{p.Total}" :
                    e.Args is OfflineStrokeReceivedEventArgs s ? $"{s.Strokes.Single().Count} dots" :
                    e.Args is SimpleResultEventArgs r ? r.Result.ToString() : "Started")));
                Assert.Contains("stored=1", pen.Play("show"));
            }
        }

        [Fact]
        public void SetPenLedColor_RemovePairedPen_DisconnectPen_and_ConnectedPens()
        {
            using (var pen = TestPen.On("v2 paired"))
            {
                _client.Next<PenEventArgs>(pen, "Authenticated");
                Assert.Contains(pen.Address, _client.Client.ConnectedPens);

                Assert.True(_client.Client.SetPenLedColor(pen, PenDevice.PenTipColor.Mint));
                // An address with no connected pen gives false.
                Assert.False(_client.Client.SetPenLedColor("000000000000", PenDevice.PenTipColor.Mint));
                // Mint reaches the pen as the ARGB value FF3EB489.
                Assert.Contains("color=FF3EB489", pen.Play("show"));

                _client.Client.RemovePairedPen(pen);
                Assert.Contains("paired=False", pen.Play("show"));

                // Disconnect takes effect later, so ConnectedPens is polled until the pen has gone
                // or the timeout passes.
                _client.Client.Disconnect(pen);
                var deadline = DateTime.UtcNow + TestClient.Timeout;
                while (_client.Client.ConnectedPens.Contains(pen.Address) && DateTime.UtcNow < deadline)
                {
                    Thread.Sleep(20);
                }

                Assert.DoesNotContain(pen.Address, _client.Client.ConnectedPens);
                Assert.Contains("connected=False", pen.Play("show"));
            }
        }

        [Fact]
        public void Stop_says_goodbye_and_the_server_serves_the_next_client()
        {
            var client = TestClient.Start();
            // Dispose returns only after the server log has recorded one more "Client
            // disconnected", so the next Start does not meet a closing session.
            client.Dispose();
            Assert.False(client.Client.IsStarted);

            using (var next = TestClient.Start())
            {
                Assert.NotEmpty(_server.ServerProcessIds());
            }
        }

        [Fact]
        public void A_call_before_Start_fails_with_not_connected()
        {
            // This client has never been started.
            var client = new SollaTroManagerClient();
            Assert.Equal("Not connected to server", Assert.Throws<InvalidOperationException>(() => client.RequestPenStatus("9C7BD2000000")).Message);
        }
    }
}
