namespace InputFramework.MultiUserControls.Ink.Tools
{
    /// <summary>
    /// Whether and how a pen's finished strokes are simplified (see StrokeSimplifcation).
    /// </summary>
    public class SimplificationAttributes
    {
        public bool IsEnabled { get; set; }

        public double SegmentTolerance { get; set; } = 0.5;

        public double RadialTolerance { get; set; } = 1.0;
    }
}
