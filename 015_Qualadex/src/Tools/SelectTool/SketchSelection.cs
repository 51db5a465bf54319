using System.Collections.Generic;
using System.Linq;
using Qualadex.ViewModel;

namespace Qualadex.Tools.SelectTool
{
    /// <summary>
    /// What a select adorner holds in Qualadex: the selected ink strokes and content elements.
    /// </summary>
    public class SketchSelection
    {
        public SketchSelection(IEnumerable<System.Windows.Ink.Stroke> strokes, IEnumerable<ContentVM> content)
        {
            SelectedStrokes = strokes.ToList();
            SelectedContent = content.ToList();
        }

        public List<System.Windows.Ink.Stroke> SelectedStrokes { get; }

        public List<ContentVM> SelectedContent { get; }
    }
}
