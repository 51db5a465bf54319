/*
 * Base class for the pop-up value pickers. Angle and Origin are dependency properties for placing
 * the control. Subclasses call RaiseKillSkidEvent when a touch ends so a KillMe subscriber can
 * remove the picker. Capture lets the owner hand a touch device to the picker.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace Pinboard.View
{
    public class ValueSkid : UserControl
    {
        #region Public Methods
        public delegate void KillMeEvent(object sender, EventArgs e);

        public event KillMeEvent KillMe;

        public double Angle
        {
            get { return (double) GetValue(AngleProperty); }
            set { SetValue(AngleProperty, value); }
        }
        public Point Origin
        {
            get { return (Point) GetValue(OriginProperty); }
            set { SetValue(OriginProperty, value); }
        }
        #endregion

        public static readonly DependencyProperty AngleProperty =
            DependencyProperty.Register("Angle", typeof (double), typeof (ValueSkid), new UIPropertyMetadata(0.0));

        public static readonly DependencyProperty OriginProperty = DependencyProperty.Register("Origin",
            typeof (Point), typeof (ValueSkid), new UIPropertyMetadata(new Point(0.0, 0.0)));


        /// <summary>
        /// SubTree capture sends the device's input to this control or its children, so child
        /// swatches still get their own touch events.
        /// </summary>
        public void Capture(TouchDevice device)
        {
            device.Capture(this, CaptureMode.SubTree);
        }

        /// <summary>
        /// Checks for subscribers first, because invoking a null event would throw
        /// NullReferenceException.
        /// </summary>
        protected void RaiseKillSkidEvent()
        {
            if (KillMe != null)
            {
                KillMe(this, new EventArgs());
            }
        }
    }
}
