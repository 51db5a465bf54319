/*
 * A toggle button whose content is one glyph that swaps between two icons as it is checked and
 * unchecked. Checked and Unchecked events, and changes to either icon property, all call
 * UpdateGlyph. UpdateGlyph picks the icon for the current state, so the glyph stays in step
 * whichever of them changes.
 */
using System.Windows;

namespace InputFramework.MultiUserControls.Controls
{
    /// <summary>
    /// A check box drawn as an icon: it shows Icon while unchecked and CheckedIcon while checked.
    /// </summary>
    public class IconCheckBox : System.Windows.Controls.Primitives.ToggleButton
    {
        /// <summary>
        /// Unchecked defaults to ArrowLeft and checked to ArrowRight; both properties share one
        /// callback.
        /// </summary>
        public static readonly DependencyProperty IconProperty =
            DependencyProperty.Register("Icon", typeof(IconSet), typeof(IconCheckBox), new PropertyMetadata(IconSet.ArrowLeft, OnIconChanged));

        public static readonly DependencyProperty CheckedIconProperty =
            DependencyProperty.Register("CheckedIcon", typeof(IconSet), typeof(IconCheckBox), new PropertyMetadata(IconSet.ArrowRight, OnIconChanged));

        private readonly Icons _glyph = new Icons();

        public IconCheckBox()
        {
            this.Content = this._glyph;
            this.Checked += (_, __) => this.UpdateGlyph();
            this.Unchecked += (_, __) => this.UpdateGlyph();
            // The initial call is needed because the defaults raise no change callback; without it
            // the glyph would stay blank until the first toggle.
            this.UpdateGlyph();
        }

        public IconSet Icon
        {
            get { return (IconSet)this.GetValue(IconProperty); }
            set { this.SetValue(IconProperty, value); }
        }

        public IconSet CheckedIcon
        {
            get { return (IconSet)this.GetValue(CheckedIconProperty); }
            set { this.SetValue(CheckedIconProperty, value); }
        }

        private static void OnIconChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((IconCheckBox)d).UpdateGlyph();
        }

        private void UpdateGlyph()
        {
            // Only a true state shows CheckedIcon; an indeterminate (null) state shows Icon, the
            // same as unchecked.
            this._glyph.Icon = this.IsChecked == true ? this.CheckedIcon : this.Icon;
        }
    }
}
