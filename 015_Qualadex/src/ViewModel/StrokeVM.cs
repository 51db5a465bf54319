using Qualadex.Model;

namespace Qualadex.ViewModel
{
    /// <summary>
    /// Pairs a stroke of the whiteboard model with the ink stroke that shows it on the canvas.
    /// </summary>
    public class StrokeVM
    {
        public StrokeVM(SimpleStrokeModel model, System.Windows.Ink.Stroke stroke)
        {
            Model = model;
            Stroke = stroke;
        }

        public SimpleStrokeModel Model { get; }

        public System.Windows.Ink.Stroke Stroke { get; internal set; }
    }
}
