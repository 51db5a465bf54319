using System.Windows.Ink;

namespace InputFramework.MultiUserControls.Ink.Tools.Select
{
    /// <summary>
    /// State of a select tool's selection: the selected strokes and the adorner showing them.
    /// </summary>
    public class SelectionAdornerViewModel
    {
        public StrokeCollection InkSelection { get; } = new StrokeCollection();

        public SelectAdorner Adorner { get; internal set; }
    }
}
