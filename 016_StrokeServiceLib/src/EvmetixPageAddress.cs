/*
 * Parses a dotted page address into four numbers and orders addresses part by part, which
 * EvmetixRange uses to test whether an address falls between two bounds.
 */
namespace StrokeServiceLib
{
    using System;

    /// <summary>
    /// A pen page address "section.owner.note.page", e.g. "1582.21.0.0"; addresses order by their
    /// parts from left to right.
    /// </summary>
    public class EvmetixPageAddress : IComparable<EvmetixPageAddress>
    {
        private readonly long[] parts;

        public EvmetixPageAddress(string address)
        {
            // A non-numeric part makes long.Parse throw; a wrong part count is caught below.
            this.parts = Array.ConvertAll(address.Split('.'), long.Parse);
            if (this.parts.Length != 4)
            {
                throw new FormatException("not a page address: " + address);
            }
        }

        public int CompareTo(EvmetixPageAddress other)
        {
            for (int i = 0; i < 4; i++)
            {
                // Comparing numbers, not text, puts 1582.21.0.9 before 1582.21.0.10.
                int c = this.parts[i].CompareTo(other.parts[i]);
                if (c != 0)
                {
                    return c;
                }
            }

            return 0;
        }
    }
}
