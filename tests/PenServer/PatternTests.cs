/*
 * Checks that PatternAddressRegistry refuses an address equal to one already registered and parses
 * dotted addresses, and that Dot.TryToEvmetixPatternDot converts only some section and owner
 * combinations.
 */
using System;
using TelroFen;
using Xunit;

namespace Tests.PenServer
{
    public class PatternTests
    {
        [Fact]
        public void The_registry_keeps_distinct_addresses_and_reads_the_dotted_form()
        {
            var registry = new PatternAddressRegistry();
            Assert.True(registry.RegisterPattern(new PatternAddress(3, 27, -1, -1)));
            // An equal address built anew is refused, so registered addresses compare by value.
            Assert.False(registry.RegisterPattern(new PatternAddress(3, 27, -1, -1)));

            // "-1" parts parse as negative numbers, and "3.27.5.-1" differs in its third part.
            Assert.True(registry.IsRegistered("3.27.-1.-1"));
            Assert.False(registry.IsRegistered("3.27.5.-1"));
            // Three parts instead of four raise FormatException rather than returning false.
            Assert.Throws<FormatException>(() => registry.IsRegistered("3.27.-1"));
        }

        [Theory]
        [InlineData(9, 2, 4, 70, "2.4.2.6")]    // segment 2 has 32 pages a book
        [InlineData(9, 6, 4, 70, null)]         // segment 6 is not in the data sheet
        [InlineData(3, 2, 4, 70, null)]         // not the Evmetix section
        public void Dots_on_Evmetix_pages_get_their_segment_shelf_book_and_page(int section, int owner, int note, int page, string expected)
        {
            var dot = new Dot(section, owner, note, page, 1, 10, 20, 30, 40, 0.5f, DotTypes.PEN_MOVE, 0);

            var converted = Dot.TryToEvmetixPatternDot(dot, out var evmetixDot);

            // A null expected value means a false return and a null out dot.
            Assert.Equal(expected != null, converted);
            Assert.Equal(expected, evmetixDot == null ? null : $"{evmetixDot.Section}.{evmetixDot.Owner}.{evmetixDot.Note}.{evmetixDot.Page}");
        }
    }
}
