namespace InputFramework.MultiUserControls.Controls
{
    /// <summary>
    /// The framework's icon font: the character that draws an icon.
    /// </summary>
    public static class IconFont
    {
        public static string ToUnicode(IconSet icon)
        {
            return Icons.GetGlyph(icon);
        }
    }
}
