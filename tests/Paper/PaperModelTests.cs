using System;
using Paper.DataModel;
using RemoteCollaboration;
using Xunit;

namespace Tests.Paper
{
    // The Paper data model's page, document and view-model classes hold PresentationCore types
    // (Color, strokes, brushes), which Mono cannot load: the live stroke feed and the document
    // save/load round trip are not testable here. These are the WPF-free rules they rest on.
    public class PaperModelTests
    {
        // The DAO puts every page that no group lists into a new group; it finds the listed ones by
        // List.Contains with a newly built pair, so pairs must compare by value.
        [Fact]
        public void GroupPageListFindsAPageByANewPairOfItsAddressAndNumber()
        {
            var group = new GroupDataModel { Label = "", Color = "#ffffff" };
            group.PageNumbers.Add(new PageAddressNumberPair("1582.21.0.4", 5));

            Assert.Contains(new PageAddressNumberPair("1582.21.0.4", 5), group.PageNumbers);
            Assert.DoesNotContain(new PageAddressNumberPair("1582.21.0.4", 6), group.PageNumbers);
            Assert.DoesNotContain(new PageAddressNumberPair("1582.21.1.4", 5), group.PageNumbers);
        }

        [Fact]
        public void PageNumberCountsTheNotesPagesFromOne()
        {
            var pair = PageAddressNumberPair.FromPageAddress("1582.21.3.0");

            Assert.Equal("1582.21.3.0", pair.PageAddress);
            Assert.Equal(1, pair.PageNumber);
            Assert.Equal(12, PageAddressNumberPair.FromPageAddress("1582.21.3.11").PageNumber);
        }

        [Fact]
        public void PagesOfOneNoteShareThePaperType()
        {
            Assert.Equal("1582.21.3", PageAddressNumberPair.GetPaperType("1582.21.3.0"));
            Assert.Equal(PageAddressNumberPair.GetPaperType("1582.21.3.0"), PageAddressNumberPair.GetPaperType("1582.21.3.7"));
            Assert.NotEqual(PageAddressNumberPair.GetPaperType("1582.21.3.0"), PageAddressNumberPair.GetPaperType("1582.21.4.0"));
        }

        [Fact]
        public void AnAddressWithoutFourNumericPartsIsRejected()
        {
            Assert.Throws<FormatException>(() => PageAddressNumberPair.FromPageAddress("1582.21.3"));
            Assert.Throws<FormatException>(() => PageAddressNumberPair.GetPaperType("1582.21.x.0"));
        }

        // RemotePaperAdapter applies a received change inside Track and drops the local events it
        // raises meanwhile (IsProcessing), so nothing is echoed back; a nested or failing change
        // must not end or keep the mark early.
        [Fact]
        public void ChangeTrackerMarksAnIdForTheWholeTrackCall()
        {
            var tracker = new ChangeTracker();
            bool seenInside = false;
            bool seenAfterNested = false;

            tracker.Track("a", () =>
            {
                seenInside = tracker.IsProcessing("a") && !tracker.IsProcessing("b");
                tracker.Track("a", () => { });
                seenAfterNested = tracker.IsProcessing("a");
            });
            Assert.Throws<InvalidOperationException>(() => tracker.Track("b", () => throw new InvalidOperationException()));

            Assert.True(seenInside);
            Assert.True(seenAfterNested);
            Assert.False(tracker.IsProcessing("a"));
            Assert.False(tracker.IsProcessing("b"));
        }
    }
}
