using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using DPMainController;
using PenStateLibrary.ViewModel;
using StrokeServiceProxyLib;
using Xunit;

namespace Tests.PenState
{
    /// <summary>
    /// An Evmetix pen tracked through the real stroke service host and its proxy, the pen played on
    /// the host's driver stand-in.
    /// </summary>
    public class EvmetixStrokeServiceTests : PenStateTestBase
    {
        private const string serial = "AJ3-AAE-NP7-7R";
        private readonly Process host;
        private readonly StrokeServiceProxy proxy;

        public EvmetixStrokeServiceTests()
        {
            string uri = $"net.tcp://127.0.0.1:{FreePort()}/jalnezo.strokeservice";
            host = StartProgram("StrokeServiceHost.exe", uri, "stroke service");
            proxy = new StrokeServiceProxy("PenStateTests", uri + "/ISubscribe");
        }

        public override void Dispose()
        {
            proxy.Dispose();
            host.StandardInput.WriteLine("quit");
            if (!host.WaitForExit(5000))
            {
                host.Kill();
            }
            StrokeService.StrokeServiceHost.Clean("PenStateTests", serial);
            base.Dispose();
        }

        private void Play(params string[] lines)
        {
            foreach (var line in lines)
            {
                host.StandardInput.WriteLine(line);
            }
        }

        /// <summary>
        /// Subscribes and waits until the service relays live events to this subscriber (an
        /// operating-mode status is relayed, not stored), so events stored for it earlier are past.
        /// </summary>
        private void Subscribe()
        {
            bool relayed = false;
            proxy.OnOperatingModeStatusEvent += (serial, mode) => relayed = true;
            proxy.Subscribe();
            WaitFor(() =>
            {
                Play("opmode PROBE 0");
                Thread.Sleep(100);
                return relayed;
            });
        }

        [Fact]
        public void PenStateFollowsThePenThroughTheStrokeService()
        {
            Subscribe();
            var vm = new StateViewModel();
            int warnings = 0, criticals = 0;
            var errors = new System.Collections.Concurrent.ConcurrentQueue<object>();
            vm.OnBatteryWarning += p => warnings++;
            vm.OnBatteryCritical += p => criticals++;
            vm.OnPenDecodingErrorOccured += (p, type) => errors.Enqueue(type);
            new EvmetixStrokeServicePenStateAdapter(vm, proxy);

            Play($"battery {serial} 42", $"connect {serial} ADP_601 1 1.0 hw1 sw1 00:11:22:33:44:55 1", $"info {serial}");
            WaitFor(() => vm.GetConnectedPenStateModel(serial)?.PenRemainingBatteryCapacity == 42);
            var pen = vm.GetConnectedPenStateModel(serial);
            // The id is the serial's letters and digits read in base 36.
            Assert.Equal(38500493202849735L, pen.PenId);
            Assert.Equal("DP_PEN_TYPE_NEO1 (NP7-7R)", pen.PenName);
            // Pen info from the service: the ADP_601 is not a Bluetooth pen.
            WaitFor(() => !pen.IsBluetoothDevice);

            // Battery notifications are raised once per pen until the flag is reset.
            Play($"warning {serial}", $"warning {serial}", $"critical {serial}", $"critical {serial}");
            WaitFor(() => pen.PenBatteryCritical);

            // Off the pattern in a locked segment: a pattern error once the pen is lifted.
            Play($"down {serial}");
            Play(Enumerable.Repeat($"decoding {serial} {(int)DP_DecodingStatusType.DP_OUTSIDE_SD_FS_MAPPING}", 5).ToArray());
            Play($"up {serial}");
            WaitFor(() => errors.Count == 1);

            // Writing again, one more frame not decoded after 300 and no tracking for over 10
            // seconds: a decoding error.
            Play($"down {serial}");
            WaitFor(() => pen.PenActive);
            pen.DecodeFailedCnt = 300;
            pen.LastTrackingEventTimeStamp = DateTime.Now.AddSeconds(-11);
            Play($"decoding {serial} {(int)DP_DecodingStatusType.DP_NOT_DECODED}");

            Play($"up {serial}", $"disconnect {serial}");
            WaitFor(() => vm.KnownPens.Contains(pen));
            Assert.Empty(vm.ConnectedPens);
            Assert.Equal(new object[]
            {
                DP_DecodingStatusType.DP_DECODING_FAILED_NONANOTO_PAPERTYPE_INCL_HARDWARE_OR_UNSUPPORTED_FORMAT,
                DP_DecodingStatusType.DP_DECODING_FAILED_NONANOTO_PAPERTYPE_OUTLIER
            }, errors.ToArray());
            Assert.Equal(1, warnings);
            Assert.Equal(1, criticals);
        }
    }
}
