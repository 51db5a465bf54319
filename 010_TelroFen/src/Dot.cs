using System.Runtime.Serialization;

namespace TelroFen
{
    /// <summary>
    /// One pen position on a pattern page: the page address (section.owner.note.page), the
    /// position as whole units X, Y plus hundredths Fx, Fy, and the force from 0 to 1.
    /// </summary>
    [DataContract]
    public class Dot
    {
        /// <summary>
        /// Ncode section on which the Evmetix pattern pages are printed. The owner names the
        /// Evmetix segment, the note the shelf, and the page counts on across the shelf's books.
        /// </summary>
        public const int EvmetixSection = 9;

        public Dot(int section, int owner, int note, int page, long timestamp, int x, int y, int fx, int fy, float force, DotTypes dotType, int color)
        {
            Section = section;
            Owner = owner;
            Note = note;
            Page = page;
            Timestamp = timestamp;
            X = x;
            Y = y;
            Fx = fx;
            Fy = fy;
            Force = force;
            DotType = dotType;
            Color = color;
        }

        [DataMember] public int Section { get; private set; }
        [DataMember] public int Owner { get; private set; }
        [DataMember] public int Note { get; private set; }
        [DataMember] public int Page { get; private set; }
        [DataMember] public long Timestamp { get; private set; }
        [DataMember] public int X { get; private set; }
        [DataMember] public int Y { get; private set; }
        [DataMember] public int Fx { get; private set; }
        [DataMember] public int Fy { get; private set; }
        [DataMember] public float Force { get; private set; }
        [DataMember] public DotTypes DotType { get; private set; }
        [DataMember] public int Color { get; private set; }

        /// <summary>
        /// Gives the dot with its Evmetix address segment.shelf.book.page when it lies on an
        /// Evmetix page of a segment the data sheet lists; the segment's third value is its number
        /// of pages per book. Returns false for every other dot.
        /// </summary>
        public static bool TryToEvmetixPatternDot(Dot dot, out Dot evmetixDot)
        {
            evmetixDot = null;
            if (dot.Section != EvmetixSection || !EvmetixSegments.EvmetixSegmentPageSizes.TryGetValue(dot.Owner, out var pageSize))
            {
                return false;
            }

            var pagesPerBook = pageSize.Item3;
            evmetixDot = new Dot(dot.Owner, dot.Note, dot.Page / pagesPerBook, dot.Page % pagesPerBook, dot.Timestamp, dot.X, dot.Y,
                dot.Fx, dot.Fy, dot.Force, dot.DotType, dot.Color);
            return true;
        }

        public override string ToString() => $"{Section}.{Owner}.{Note}.{Page} ({X}.{Fx:00}, {Y}.{Fy:00}) {DotType} {Force}";
    }
}
