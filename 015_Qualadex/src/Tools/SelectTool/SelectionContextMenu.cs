using System.Windows.Controls;

namespace Qualadex.Tools.SelectTool
{
    /// <summary>
    /// Context menu shown beside a selection; the input preprocessor leaves touches on it to the
    /// menu itself.
    /// </summary>
    public class SelectionContextMenu : ContentControl
    {
        public SketchSelection Selection { get; set; }
    }
}
