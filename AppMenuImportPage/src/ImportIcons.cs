using System;
using System.Windows.Media;
using InputFramework.MultiUserControls.Controls;

namespace AppMenuImportPage
{
    /// <summary>
    /// What the import page drags onto the board under the data format "Icon": an icon, an emoji or a shape,
    /// each a glyph of one of the framework's fonts.
    /// </summary>
    public abstract class ImportIconBase
    {
        /// <summary>
        /// The font size the glyphs are placed with.
        /// </summary>
        public static double FontSize = 72;

        /// <summary>
        /// The colour chosen for the glyph, or null for the default colour.
        /// </summary>
        public Brush OverrideForeground { get; set; }

        /// <summary>
        /// A font of the framework assembly, by the family source text items store.
        /// </summary>
        internal static string FrameworkFont(string name)
        {
            return "/InputFramework.MultiUserControls;component/Resources/#" + name;
        }

        /// <summary>
        /// The WPF font family of a family source from FrameworkFont.
        /// </summary>
        public static FontFamily ToFontFamily(string familySource)
        {
            return new FontFamily(new Uri("pack://application:,,,/"), familySource);
        }
    }

    public class ImportIcon : ImportIconBase
    {
        public static readonly string IconFontFamily = FrameworkFont("galrotix-ui-icons");

        public ImportIcon(IconSet icon)
        {
            Icon = icon;
        }

        public IconSet Icon { get; private set; }
    }

    public class ImportEmoji : ImportIconBase
    {
        public static readonly string IconFontFamily = FrameworkFont("EmojiOneMozilla");

        public ImportEmoji(string emoji)
        {
            Emoji = emoji;
        }

        /// <summary>
        /// The emoji's characters.
        /// </summary>
        public string Emoji { get; private set; }
    }

    public class ImportShape : ImportIconBase
    {
        public static readonly string ShapeFontFamily = FrameworkFont("Flowchart");

        public ImportShape(string shape)
        {
            Shape = shape;
        }

        /// <summary>
        /// The shape's name in the shape font (ShapeFont.ToUnicode gives its glyph).
        /// </summary>
        public string Shape { get; private set; }
    }
}
