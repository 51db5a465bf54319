using System;
using System.Windows;
using System.Windows.Ink;
using System.Windows.Input;
using InputFramework.MultiUserControls.Utilities.QuadTree;

namespace InputFramework.MultiUserControls.Ink
{
    /// <summary>
    /// The framework's stroke: a WPF stroke with an id, a collecting state while a device still
    /// draws it, and a BoundsChanged event so a quad tree and editors can follow its growth.
    /// </summary>
    public class Stroke : System.Windows.Ink.Stroke, IQuadObject
    {
        public Stroke(StylusPointCollection stylusPoints)
            : base(stylusPoints)
        {
            this.Invalidated += this.OnInvalidated;
        }

        public Stroke(StylusPointCollection stylusPoints, DrawingAttributes drawingAttributes)
            : base(stylusPoints, drawingAttributes)
        {
            this.Invalidated += this.OnInvalidated;
        }

        /// <summary>
        /// Raised whenever points, transformation or drawing attributes change the stroke's
        /// bounds.
        /// </summary>
        public event EventHandler BoundsChanged;

        /// <summary>
        /// Identity given by the document model (null for a stroke that has none yet).
        /// </summary>
        public object Id { get; set; }

        /// <summary>
        /// True from the device's down until its up: the stroke is in its collection already but
        /// still grows.
        /// </summary>
        public bool IsCollecting { get; set; }

        public Rect Bounds => this.GetBounds();

        /// <summary>
        /// Returns a framework stroke (the same Id, copied points and attributes), also when
        /// cloned through a WPF StrokeCollection.
        /// </summary>
        public override System.Windows.Ink.Stroke Clone()
        {
            return new Stroke(this.StylusPoints.Clone(), this.DrawingAttributes.Clone())
            {
                Id = this.Id
            };
        }

        private void OnInvalidated(object sender, EventArgs e)
        {
            this.BoundsChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
