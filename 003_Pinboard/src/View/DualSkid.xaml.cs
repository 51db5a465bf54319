/*
 * A two-row touch picker with style swatches (Borders) and color swatches (Rectangles). Entering
 * either row records that value and raises ChangeValue with both the current style and the current
 * color. The listener therefore always receives a full pair. Entering or leaving a row sets
 * SecondaryMode, which decides whose grid is drawn on top. Any lift raises KillMe through the base
 * class. Unlike ColorSkid, leaving never reverts a value, and this class releases no touch capture
 * itself.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

namespace Pinboard.View
{
    public partial class DualSkid : ValueSkid
	{
        private int _currentStyleID;
        private int _currentColorID;

        public class ChangeValueEventArgs : EventArgs { public int StyleID { get; set; } public int ColorID { get; set; } }

        public delegate void ChangeValueEvent(object sender, ChangeValueEventArgs e);

        public event ChangeValueEvent ChangeValue;
        
        public bool SecondaryMode
        {
            get { return (bool)GetValue(SecondaryModeProperty); }
            set { SetValue(SecondaryModeProperty, value); }
        }

        /// <summary>
        /// The default value false does not call OnSecondaryModeChanged, so until the first change
        /// the grids keep the z-order the markup gives them.
        /// </summary>
        public static readonly DependencyProperty SecondaryModeProperty = DependencyProperty.Register("SecondaryMode",
                typeof(bool), typeof(DualSkid), new UIPropertyMetadata(false, OnSecondaryModeChanged));

        private static void OnSecondaryModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((DualSkid) d).UpdateVisibility();
        }

        public void UpdateVisibility()
        {
            // True puts the color grid above the style grid; false does the opposite.
            if (SecondaryMode)
            {
                this.uxColorGrid.SetValue(Panel.ZIndexProperty, 2);
                this.uxStyleGrid.SetValue(Panel.ZIndexProperty, 1);
            }
            else
            {
                this.uxColorGrid.SetValue(Panel.ZIndexProperty, 1);
                this.uxStyleGrid.SetValue(Panel.ZIndexProperty, 2);
            }

            // The outer border always stays above both grids, whose z-indices are only 1 or 2.
            this.uxOuterBorder.SetValue(Panel.ZIndexProperty, 10);
        }

		public DualSkid(int currentStyleID, int currentColorID, Point position)
		{
            this.InitializeComponent();
            this._currentColorID = currentColorID;
            this._currentStyleID = currentStyleID;
            this.SetOrigin(currentStyleID, position);
            this.TouchUp += new EventHandler<TouchEventArgs>(OnTouchUp);
        }

        /// <summary>
        /// Centers the current style's Border horizontally on the touch point by the same width
        /// walk that ColorSkid uses.
        /// </summary>
        private void SetOrigin(int currentStyleID, Point position)
        {
            double offset = this.uxStylePanel.Margin.Left;

            foreach (Border border in (uxStylePanel).Children)
            {
                if (border.Tag.ToString().Equals(currentStyleID.ToString()))
                {
                    offset += border.Width / 2;
                    break;
                }
                offset += border.Width;
            }
            // Puts the touch point two thirds of the way down the control. With a height of 90,
            // Origin.Y = position.Y − 60.
            this.Origin = new Point(-offset + position.X, -this.Height*2/3 + position.Y);
        }

        private void OnTouchUp(object sender, TouchEventArgs e)
        {
            this.RaiseKillSkidEvent();
        }

        private void OnColorTouchEnter(object sender, TouchEventArgs e)
        {
            int value = int.Parse((String)(((Rectangle)sender).Tag));

            _currentColorID = value;

            // The stored style goes with the new color, so a color change keeps the style chosen
            // last.
            this.RaiseChangeValueEvent(_currentStyleID, value);
            this.SecondaryMode = true;
        }

        private void OnColorTouchLeave(object sender, TouchEventArgs e)
        {
            // Leaving keeps the color row on top, so the row touched last stays in front.
            this.SecondaryMode = true;
        }

        private void OnColorTouchUp(object sender, TouchEventArgs e)
        {
            this.RaiseKillSkidEvent();
        }

        private void OnStyleTouchEnter(object sender, TouchEventArgs e)
        {
            var value = int.Parse((String)(((Border)sender).Tag));

            _currentStyleID = value;

            // The stored color goes with the new style.
            this.RaiseChangeValueEvent(value, _currentColorID);
            this.SecondaryMode = false;
        }

        private void OnStyleTouchLeave(object sender, TouchEventArgs e)
        {
            this.SecondaryMode = false;
        }

        private void OnStyleTouchUp(object sender, TouchEventArgs e)
        {
            this.RaiseKillSkidEvent();
        }

        
        private void OnTouchLeave(object sender, TouchEventArgs e)
        {
        }

        private void RaiseChangeValueEvent(int styleID, int colorID)
        {
            ChangeValueEventArgs eventArg = new ChangeValueEventArgs();
            eventArg.StyleID = styleID;
            eventArg.ColorID = colorID;

            if (this.ChangeValue != null)
            {
                this.ChangeValue(this, eventArg);
            }
        }
    }
}
