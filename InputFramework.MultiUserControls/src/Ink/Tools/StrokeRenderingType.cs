namespace InputFramework.MultiUserControls.Ink.Tools
{
    /// <summary>
    /// How a pen's stroke thickness is drawn.
    /// </summary>
    public enum StrokeRenderingType
    {
        /// <summary>The same thickness along the whole stroke.</summary>
        Uniform,

        /// <summary>The thickness follows the pen's pressure.</summary>
        Pressure
    }
}
