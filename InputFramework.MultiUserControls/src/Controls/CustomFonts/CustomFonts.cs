using System;
using System.Windows.Media;

namespace InputFramework.MultiUserControls
{
    // In the framework's root namespace: its users reach it by name beside the namespace Controls.CustomFonts
    // (SketchFont), which a class of that name in Controls would clash with.

    /// <summary>
    /// Reads a font family as text items store it: a system family name (e.g. "Segoe UI") or a font the framework
    /// carries ("/InputFramework.MultiUserControls;component/Resources/#Buxton Sketch").
    /// </summary>
    public static class CustomFonts
    {
        private static readonly Uri PackBase = new Uri("pack://application:,,,/");

        /// <summary>
        /// The family the text names; the fallback family (if any) when the text is empty.
        /// </summary>
        public static FontFamily ParseFontFamily(string fontString, string fallback = null)
        {
            if (string.IsNullOrWhiteSpace(fontString))
            {
                return string.IsNullOrWhiteSpace(fallback) ? new FontFamily() : new FontFamily(fallback);
            }
            string family = string.IsNullOrWhiteSpace(fallback) ? fontString : fontString + ", " + fallback;
            return fontString.Contains(";component/") ? new FontFamily(PackBase, family) : new FontFamily(family);
        }
    }
}
