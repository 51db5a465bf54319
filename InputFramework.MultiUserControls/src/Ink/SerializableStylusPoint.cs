using System;
using System.Windows;
using System.Windows.Input;

namespace InputFramework.MultiUserControls.Ink
{
    /// <summary>
    /// A stylus point that can be stored: position and pressure as plain fields, so the type
    /// loads where PresentationCore is missing. Only the conversions need StylusPoint.
    /// </summary>
    [Serializable]
    public class SerializableStylusPoint
    {
        public double X;

        public double Y;

        public float PressureFactor = 0.5f;

        public SerializableStylusPoint()
        {
        }

        public SerializableStylusPoint(double x, double y, float pressureFactor)
        {
            this.X = x;
            this.Y = y;
            this.PressureFactor = pressureFactor;
        }

        public SerializableStylusPoint(StylusPoint stylusPoint)
            : this(stylusPoint.X, stylusPoint.Y, stylusPoint.PressureFactor)
        {
        }

        public StylusPoint ToStylusPoint()
        {
            return new StylusPoint(this.X, this.Y, this.PressureFactor);
        }

        public Point ToPoint()
        {
            return new Point(this.X, this.Y);
        }
    }
}
