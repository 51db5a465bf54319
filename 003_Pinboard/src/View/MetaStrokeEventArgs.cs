using System;
using System.Windows;
using InputFramework.MultiUserControls.Ink;

namespace Pinboard.View
{
    /// <summary>
    /// A stroke drawn on the wall's meta stroke canvas; OriginalSource is the canvas that holds it.
    /// A handler that took care of the stroke sets Handled.
    /// </summary>
    public class MetaStrokeEventArgs : EventArgs
    {
        public MetaStrokeEventArgs(Stroke stroke, UIElement originalSource)
        {
            Stroke = stroke;
            OriginalSource = originalSource;
        }

        public Stroke Stroke { get; }

        public UIElement OriginalSource { get; }

        public bool Handled { get; set; }
    }

    /// <summary>
    /// A stroke recognised as a scratch-out gesture.
    /// </summary>
    public class MetaStrokeScratchOutEventArgs : MetaStrokeEventArgs
    {
        public MetaStrokeScratchOutEventArgs(Stroke stroke, UIElement originalSource)
            : base(stroke, originalSource)
        {
        }
    }
}
