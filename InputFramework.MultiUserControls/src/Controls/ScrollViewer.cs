using System.Windows.Controls;

namespace InputFramework.MultiUserControls.Controls
{
    /// <summary>
    /// The framework's scroll viewer: scrolls vertically, also by touch panning.
    /// </summary>
    public class ScrollViewer : System.Windows.Controls.ScrollViewer
    {
        public ScrollViewer()
        {
            this.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            this.HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled;
            this.PanningMode = PanningMode.VerticalOnly;
        }
    }
}
