/*
 * A touch color picker that positions itself so the current color's swatch sits under the touch
 * point. As a finger slides onto a swatch it reports that color through ChangeColor. If the finger
 * slides off without lifting, it reports the default color again. On lift it commits the chosen
 * color and raises KillMe. InjectTouchDown should come first: it clears the lift flag and captures
 * the touch so this control's subtree receives the enter, leave and up events.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Windows.Controls;
using System.Windows.Media.Effects;

namespace Pinboard.View
{
    public partial class ColorSkid : ValueSkid
    {
        /// <summary>
        /// Set by a lift on a swatch, so that a later leave on that swatch returns early and does
        /// not replace the committed color with the old default.
        /// </summary>
        private bool _upPerformed;
        private int _defaultColorId;
        private int _selectedColorId;

        public class ChangeColorEventArgs : EventArgs { public int ColorID { get; set; } }
        public delegate void ChangeColorEvent(object sender, ChangeColorEventArgs e);

        public event ChangeColorEvent ChangeColor;
        
        public ColorSkid() : this(0, new Point()) { }

        public ColorSkid(int currentColorID, Point position)
        {
            this.InitializeComponent();
            this.DataContext = this;

            // The setter shifts Origin from the field's initial 0, but SetOrigin on the next line
            // recomputes Origin from scratch, so only its result counts.
            this.DefaultColorId = currentColorID;
            this.SetOrigin(this.DefaultColorId, position);

            this.TouchUp += new EventHandler<TouchEventArgs>(OnTouchUp);
        }

        public int DefaultColorId
        {
            get { return this._defaultColorId; }
            set
            {
                // This runs before the field changes because ResetOrigin needs the old id to work
                // out how far to shift.
                ResetOrigin(this._defaultColorId, value);
                this._defaultColorId = value;
            }
        }

        public void InjectTouchDown(TouchEventArgs e)
        {
            this._upPerformed = false;

            e.TouchDevice.Capture(this, CaptureMode.SubTree);
        }

        /// <summary>
        /// Adds up swatch widths from the panel's left margin up to the swatch whose Tag matches,
        /// then adds half that swatch's width. For example, a margin of 10 with 40-wide swatches
        /// puts the third swatch's center at 110, so Origin.X = position.X − 110. If no Tag
        /// matches, the offset is the full width.
        /// </summary>
        public void SetOrigin(int currentColorId, Point position)
        {
            double offset = this.uxPanel.Margin.Left;
            
            foreach (Rectangle rect in (uxPanel).Children)
            {
                if (rect.Tag.ToString().Equals(currentColorId.ToString()))
                {
                    offset += rect.Width / 2;
                    break;
                }
                offset += rect.Width;
            }
            this.Origin = new Point(-offset + position.X, -this.Height / 2 + position.Y);
        }

        private void ResetOrigin(int oldColorId, int currentColorId)
        {
            var delta = currentColorId - oldColorId;

            // Treats every swatch as the width of the second child. With old id 2, new id 5 and
            // width 40, Origin.X moves left by 120.
            Rectangle rectangle = uxPanel.Children[1] as Rectangle;

            this.Origin = new Point(this.Origin.X - delta*rectangle.Width, this.Origin.Y);
        }

        private void OnTouchUp(object sender, TouchEventArgs e)
        {
            RaiseKillSkidEvent();
            e.TouchDevice.Capture(null);
            e.Handled = true;
        }

        private void OnColorTouchEnter(object sender, TouchEventArgs e)
        {
            // Tag must be a string holding an integer; the cast and the parse fail otherwise.
            var value = int.Parse((String)(((Rectangle)sender).Tag));

            this._selectedColorId = value;

            this.RaiseChangeColorEvent(value);
        }

        private void OnColorTouchLeave(object sender, TouchEventArgs e)
        {
            if(this._upPerformed)
                return;

            this.RaiseChangeColorEvent(this.DefaultColorId);
            this._selectedColorId = this.DefaultColorId;
        }

        private void OnColorTouchUp(object sender, TouchEventArgs e)
        {
            this._upPerformed = true;
            // Going through the property shifts Origin, so the committed swatch stays under the
            // same screen point.
            this.DefaultColorId = this._selectedColorId;

            RaiseKillSkidEvent();

            e.TouchDevice.Capture(null);
            e.Handled = true;
        }

        private void RaiseChangeColorEvent(int colorId)
        {
            ChangeColorEventArgs eventArg = new ChangeColorEventArgs();
            eventArg.ColorID = colorId;

            if (this.ChangeColor != null)
            {
                this.ChangeColor(this, eventArg);
            }
        }

    }
}
