using System.Windows;

namespace InputFramework.MultiUserControls.Controls
{
    /// <summary>
    /// A square button that shows a picture or a short label as a tile (e.g. a background template).
    /// </summary>
    public class TileButton : Button
    {
        public TileButton()
        {
            this.MinWidth = 96;
            this.MinHeight = 96;
            this.Margin = new Thickness(4);
        }
    }
}
