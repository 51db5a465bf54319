namespace StrokeServiceLib
{
    /// <summary>
    /// The page addresses from first to last, both included.
    /// </summary>
    public class EvmetixRange
    {
        private readonly EvmetixPageAddress first;

        private readonly EvmetixPageAddress last;

        public EvmetixRange(EvmetixPageAddress first, EvmetixPageAddress last)
        {
            this.first = first;
            this.last = last;
        }

        public bool Contains(EvmetixPageAddress address)
        {
            return this.first.CompareTo(address) <= 0 && address.CompareTo(this.last) <= 0;
        }
    }
}
