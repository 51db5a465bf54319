/*
 * A text block that shows the glyph of an IconSet value in the Segoe UI Symbol font. Setting Icon
 * maps the value through GetGlyph and writes the result to Text, so font size, colour and
 * alignment apply as they do to any text. GetGlyph is static, so code that needs the character
 * without a control can call it directly, as IconFont does.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace InputFramework.MultiUserControls.Controls
{
    /// <summary>
    /// Draws the glyph of an IconSet value as text: each icon is a Unicode symbol, sized by FontSize and
    /// coloured by Foreground. IconSet.None draws nothing.
    /// </summary>
    public class Icons : TextBlock
    {
        /// <summary>
        /// The default None maps to empty text. A callback runs only on a change, so a new Icons
        /// shows nothing until Icon is set to some other value.
        /// </summary>
        public static readonly DependencyProperty IconProperty =
            DependencyProperty.Register("Icon", typeof(IconSet), typeof(Icons),
                new FrameworkPropertyMetadata(IconSet.None, OnIconChanged));

        /// <summary>
        /// One family instance is shared by every icon rather than created per control.
        /// </summary>
        private static readonly FontFamily SymbolFont = new FontFamily("Segoe UI Symbol");

        public Icons()
        {
            this.FontFamily = SymbolFont;
            // The glyph is centred in whatever width the icon is given.
            this.TextAlignment = TextAlignment.Center;
        }

        public IconSet Icon
        {
            get { return (IconSet)this.GetValue(IconProperty); }
            set { this.SetValue(IconProperty, value); }
        }

        /// <summary>
        /// The symbol that stands for the icon.
        /// </summary>
        public static string GetGlyph(IconSet icon)
        {
            // Each value maps to a fixed one-character string. Two of them are plain letters and
            // need no symbol coverage in the font.
            switch (icon)
            {
                case IconSet.ArrowDown: return "\u2193";
                case IconSet.ArrowLeft: return "\u2190";
                case IconSet.ArrowRight: return "\u2192";
                case IconSet.ArrowUp: return "\u2191";
                case IconSet.Background: return "\u25A6";
                case IconSet.Cancel: return "\u2715";
                case IconSet.Chameleon: return "\u25D0";
                case IconSet.Clock: return "\u231A";
                case IconSet.CloudCheck: return "\u2601";
                case IconSet.CloudSyncing: return "\u21C5";
                case IconSet.Copy: return "\u2750";
                case IconSet.Cut: return "\u2702";
                case IconSet.Delete: return "\u2716";
                case IconSet.Download: return "\u2B07";
                case IconSet.DrawingOptions: return "\u270E";
                case IconSet.ExclamationSign: return "\u26A0";
                case IconSet.Export: return "\u21EA";
                case IconSet.FingerPainting: return "\u261D";
                case IconSet.Flag: return "\u2691";
                case IconSet.FlowNote: return "\u2709";
                case IconSet.FolderOpen: return "\u2397";
                case IconSet.FollowLink: return "\u2197";
                case IconSet.Group: return "\u2637";
                case IconSet.Help: return "?";
                case IconSet.HomeOverview: return "\u2302";
                case IconSet.Image: return "\u25A3";
                case IconSet.Import: return "\u21E9";
                case IconSet.Info: return "\u2139";
                case IconSet.LineDashed: return "\u2504";
                case IconSet.LineMedium: return "\u2501";
                case IconSet.Link: return "\u221E";
                case IconSet.MindMap: return "\u2734";
                case IconSet.MoreVertical: return "\u22EE";
                case IconSet.NewDocument: return "\u2398";
                case IconSet.NoSync: return "\u21CE";
                case IconSet.Pack: return "\u25A7";
                case IconSet.Package: return "\u25A4";
                case IconSet.PagesSingle: return "\u25AF";
                case IconSet.Pdf: return "\u2261";
                case IconSet.Pen: return "\u2712";
                case IconSet.PenPainting: return "\u270D";
                case IconSet.Person: return "\u263A";
                case IconSet.Play: return "\u25B6";
                case IconSet.Ppt: return "\u25AD";
                case IconSet.Presenter: return "\u2616";
                case IconSet.Print: return "\u2399";
                case IconSet.Redo: return "\u21B7";
                case IconSet.Save: return "\u2B73";
                case IconSet.Secure: return "\u26BF";
                case IconSet.Settings: return "\u2699";
                case IconSet.Share: return "\u2934";
                case IconSet.Sync: return "\u21BB";
                case IconSet.Text: return "T";
                case IconSet.UnPack: return "\u25A1";
                case IconSet.Undo: return "\u21B6";
                case IconSet.Ungroup: return "\u2630";
                case IconSet.Vector: return "\u2B20";
                case IconSet.WePaper: return "\u2338";
                // Any value without a case, None included, yields an empty string, so the control
                // draws nothing instead of failing. A newly added IconSet member stays blank until
                // it gets a case here.
                default: return string.Empty;
            }
        }

        /// <summary>
        /// Text is rewritten only when Icon changes; changing the font or foreground needs no new
        /// lookup.
        /// </summary>
        private static void OnIconChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((Icons)d).Text = GetGlyph((IconSet)e.NewValue);
        }
    }
}
