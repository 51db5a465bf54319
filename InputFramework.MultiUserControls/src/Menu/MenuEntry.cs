using System.Windows.Input;
using System.Windows.Media;

namespace InputFramework.MultiUserControls.Menu
{
    /// <summary>
    /// An entry of a context menu: the text and image shown, and the command it runs (null: an entry that runs
    /// nothing).
    /// </summary>
    public class MenuEntry
    {
        public MenuEntry(string label, ImageSource image, ICommand command)
        {
            this.Label = label;
            this.Image = image;
            this.Command = command;
        }

        public string Label { get; }

        public ImageSource Image { get; }

        public ICommand Command { get; }
    }
}
