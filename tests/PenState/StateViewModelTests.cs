/*
 * Tests StateViewModel directly, with no stroke service, against the known-pens store that the
 * base class points at an empty temporary folder for each test. One fact drives the view model's
 * commands on pens connected by hand, then reads the stored pens back from a new app domain and
 * from a new view model. The theories set a pen's counters and timestamps directly and call the
 * decoding-error, pattern-error and notification-similarity checks. Every test builds its own
 * StateViewModel, so no pen or event handler carries over between cases.
 */
using System;
using System.Linq;
using DPMainController;
using PenStateLibrary.ViewModel;
using Xunit;

namespace Tests.PenState
{
    public class StateViewModelTests : PenStateTestBase
    {
        /// <summary>
        /// Gives each pen a serial built from its id, e.g. id 2 gives SERIAL2, so the three pens in
        /// a test never share a serial.
        /// </summary>
        private static PenStateViewModel Pen(long id, string name)
        {
            return new PenStateViewModel { PenId = id, PenName = name, PenSerial = "SERIAL" + id };
        }

        [Fact]
        public void KnownPensAreRenamedAndDeletedAndKeptAcrossARestart()
        {
            var vm = new StateViewModel();
            var pens = new[] { Pen(1, "A"), Pen(2, "New Pen_2"), Pen(3, "C") };
            foreach (var pen in pens)
            {
                // All three pens are connected first; only pens 1 and 2 are then disconnected, so
                // pen 3 stays connected for the rest of the test.
                vm.ConnectPen(pen);
            }
            vm.DisconnectPen(pens[0]);
            vm.DisconnectPen(pens[1]);

            // Parameters arrive as the XAML binds them: the pen id itself.
            vm.SetInEditingMode.Execute(2L);
            // The command finds the pen by the long id alone, so passing 2L is enough to mark pen
            // 2.
            Assert.True(pens[1].IsInEditingMode);
            // Resetting renames every pen to "New Pen_" plus its id, whatever its name was: "A"
            // and "C" change, and pen 2 keeps the same name.
            vm.ResetAllPenNames.Execute(null);
            Assert.Equal(new[] { "New Pen_1", "New Pen_2", "New Pen_3" }, pens.Select(p => p.PenName));
            // Deletes pen 1 by id, so only pen 1 should be missing from the store read next.
            vm.DeletePairedPen.Execute(1L);
            // The restarted read shows the reset names were stored, and that the still connected
            // pen 3 is in the store as well as the known pen 2.
            Assert.Equal(new[] { "2 New Pen_2", "3 New Pen_3" }, KnownPensAfterRestart());

            // Deleting all known pens keeps the connected one stored.
            vm.DeleteAllPairedPens.Execute(null);
            // This view model's known list is empty, yet the next line's fresh view model still
            // loads pen 3 from the store.
            Assert.Empty(vm.KnownPens);
            Assert.Equal(new long[] { 3 }, new StateViewModel().KnownPens.Select(p => p.PenId));
        }

        /// <summary>
        /// The known pens as a freshly loaded library sees them: a new app domain starts from the store.
        /// </summary>
        private static string[] KnownPensAfterRestart()
        {
            // The new domain gets the same setup as the current one, and it shares the process
            // environment, so it reads the same temporary store the base class set.
            var domain = AppDomain.CreateDomain("restart", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                // ReadKnownPens runs inside the new domain; its result comes back through the
                // domain's data slot as a serializable string array.
                domain.DoCallBack(ReadKnownPens);
                return (string[])domain.GetData("pens");
            }
            finally
            {
                // Unloaded in finally, so a failed read or cast does not leave the extra domain
                // loaded.
                AppDomain.Unload(domain);
            }
        }

        private static void ReadKnownPens()
        {
            // Each pen becomes "id name", e.g. "2 New Pen_2", and the list is sorted so the
            // assertion does not depend on the store's order.
            AppDomain.CurrentDomain.SetData("pens", new StateViewModel().KnownPens.Select(p => p.PenId + " " + p.PenName).OrderBy(n => n).ToArray());
        }

        /// <summary>
        /// A report needs both conditions: 301 failures after 11 seconds reports, while 300
        /// failures, or 9 seconds, does not.
        /// </summary>
        [Theory]
        [InlineData(301, 11, true)]
        [InlineData(300, 11, false)]
        [InlineData(301, 9, false)]
        public void DecodingErrorNeedsOver300FailuresAndOver10SecondsWithoutTracking(long failures, int secondsSinceTracking, bool reported)
        {
            var vm = new StateViewModel();
            object status = null;
            vm.OnPenDecodingErrorOccured += (p, type) => status = type;
            // The timestamp is set relative to now, so the 9 and 11 second cases fall on either
            // side of 10 seconds.
            var pen = new PenStateViewModel { DecodeFailedCnt = failures, LastTrackingEventTimeStamp = DateTime.Now.AddSeconds(-secondsSinceTracking) };

            vm.UpdateAndProcessDecodingErrors(pen);

            Assert.Equal(reported ? DP_DecodingStatusType.DP_DECODING_FAILED_NONANOTO_PAPERTYPE_OUTLIER : null, status);
            // A report resets the failure count to 0; without one the count is left as it was.
            Assert.Equal(reported ? 0 : failures, pen.DecodeFailedCnt);
        }

        /// <summary>
        /// With 10 strokes, 5 off the pattern and 4 failed decodes report an error, and the locked
        /// segment picks the type; 4 off with 6 failures, or 5 off with only 3 failures, report
        /// nothing, and so does a single clean stroke.
        /// </summary>
        [Theory]
        [InlineData(10, 5, 4, false, DP_DecodingStatusType.DP_DECODING_FAILED_NONANOTO_PAPERTYPE)]
        [InlineData(10, 5, 4, true, DP_DecodingStatusType.DP_DECODING_FAILED_NONANOTO_PAPERTYPE_INCL_HARDWARE_OR_UNSUPPORTED_FORMAT)]
        [InlineData(10, 4, 6, false, null)]
        [InlineData(10, 5, 3, false, null)]
        [InlineData(1, 0, 0, false, null)]
        public void PatternErrorNeedsHalfTheStrokesOffPattern(long strokes, long nonEvmetix, long failures, bool segmentLocked, DP_DecodingStatusType? expected)
        {
            var vm = new StateViewModel();
            object status = null;
            vm.OnPenDecodingErrorOccured += (p, type) => status = type;
            var pen = new PenStateViewModel { StrokeEventCnt = strokes, NonEvmetixPaperCnt = nonEvmetix, DecodeFailedCnt = failures, SegmentLockedFlag = segmentLocked };

            vm.UpdateAndProcessPatternErrors(pen);

            Assert.Equal(expected, status);
            // The stroke count is reset to 0 only when an error is reported; otherwise it is kept.
            Assert.Equal(expected == null ? strokes : 0, pen.StrokeEventCnt);
        }

        [Theory]
        [InlineData("Pen 1", "Battery low", "S1", true, true)]
        [InlineData("Pen 1", "Battery critical", "S1", true, false)]
        public void NotificationsAreSimilarForTheSamePenKindAndMessage(string name, string message, string serial, bool isBattery, bool similar)
        {
            // The notification already shown; the next one differs from it in battery level and Id
            // in both cases.
            var shown = new PenNotificationViewModel { Name = "Pen 1", Message = "Battery low", Serial = "S1", IsBatteryNotification = true, BatteryLevel = "9%", Id = 1 };
            var next = new PenNotificationViewModel { Name = name, Message = message, Serial = serial, IsBatteryNotification = isBattery, IsDecodeNotification = !isBattery, BatteryLevel = "5%", Id = 2 };

            // Same name, message, serial and battery kind count as similar despite the other
            // battery level; a different message does not.
            Assert.Equal(similar, next.IsSimilar(shown));
        }
    }
}
