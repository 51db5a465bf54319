namespace InputFramework.MultiUserControls.Controls.CustomFonts
{
    /// <summary>
    /// The hand-writing font of the framework (Buxton Sketch) that recognised ink is set in: its family name
    /// as text items and CustomFonts.ParseFontFamily take it.
    /// </summary>
    public static class SketchFont
    {
        public const string Name = "/InputFramework.MultiUserControls;component/Resources/#Buxton Sketch";
    }
}
