/*
 * Holds one snapping line, fixed at construction: its axis, its coordinate and whether it runs
 * through an item's middle.
 */
namespace InputFramework.MultiUserControls.Input.Snapping
{
    internal class Guide : IGuide
    {
        public Guide(bool isHorizontal, double position, bool isCenterGuide)
        {
            this.IsHorizontal = isHorizontal;
            this.Position = position;
            this.IsCenterGuide = isCenterGuide;
        }

        public bool IsHorizontal { get; }

        public double Position { get; }

        public bool IsCenterGuide { get; }

        public override string ToString()
        {
            // A vertical center guide at 40 prints "x=40 (center)".
            return (IsHorizontal ? "y=" : "x=") + Position + (IsCenterGuide ? " (center)" : "");
        }
    }
}
