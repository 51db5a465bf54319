namespace InputFramework.MultiUserControls.Input.Snapping
{
    /// <summary>
    /// A line edges or centers of a moved selection snap to.
    /// </summary>
    public interface IGuide
    {
        /// <summary>
        /// True for a horizontal line (at a y position), false for a vertical one (at an x position).
        /// </summary>
        bool IsHorizontal { get; }

        double Position { get; }

        /// <summary>
        /// True when the line runs through the middle of an item rather than along its edge.
        /// </summary>
        bool IsCenterGuide { get; }
    }
}
