using System.Windows.Controls;

namespace InputFramework.MultiUserControls.Controls
{
    /// <summary>
    /// Busy indicator for work of unknown length, e.g. a pen scan.
    /// </summary>
    public partial class ProgressRing : UserControl
    {
        public ProgressRing()
        {
            InitializeComponent();
        }
    }
}
