using System.Windows.Controls;

namespace Pinboard.View.Viewer
{
    /// <summary>
    /// Interaction logic for EditorTextOptionsPanel.xaml
    /// </summary>
    public partial class EditorTextOptionsPanel : UserControl
    {
        public EditorTextOptionsPanel()
        {
            // The panel has no code-behind logic.
            InitializeComponent();
        }
    }
}
