using System;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace InputFramework.MultiUserControls.Controls
{
    /// <summary>
    /// An adorner of an ink canvas whose children are placed in the canvas's inner coordinates
    /// (the strokes' space): it follows the canvas's InnerRenderTransform. Subclasses add their
    /// elements to VisualChildren and lay them out in Measure/ArrangeOverride. The adorner is
    /// shown once added to the canvas's adorner layer.
    /// </summary>
    public class InkCanvasAdorner : Adorner
    {
        public InkCanvasAdorner(InkCanvas adornedElement)
            : base(adornedElement)
        {
            this.InkCanvas = adornedElement;
            this.VisualChildren = new VisualCollection(this);
            adornedElement.InnerRenderTransformChanged += this.OnInnerRenderTransformChanged;
        }

        public InkCanvas InkCanvas { get; }

        protected VisualCollection VisualChildren { get; }

        protected override int VisualChildrenCount => this.VisualChildren.Count;

        public override GeneralTransform GetDesiredTransform(GeneralTransform transform)
        {
            var group = new GeneralTransformGroup();
            group.Children.Add(this.InkCanvas.InnerRenderTransform);
            group.Children.Add(base.GetDesiredTransform(transform));
            return group;
        }

        protected override Visual GetVisualChild(int index)
        {
            return this.VisualChildren[index];
        }

        private void OnInnerRenderTransformChanged(object sender, GenericChangedEventArgs<Transform> e)
        {
            // A replaced transform object is picked up by the adorner layer's next update; changes
            // inside the same transform are followed by rendering directly.
            if (!ReferenceEquals(e.OldValue, e.NewValue))
            {
                AdornerLayer.GetAdornerLayer(this.InkCanvas)?.Update(this.InkCanvas);
            }
        }
    }
}
