/*
 * Shows pen state bound to a caller-supplied StateViewModel, and its button opens the shared pen
 * pairing window with this control's window as owner.
 */
using System.Windows;
using System.Windows.Controls;
using PenStateLibrary.ViewModel;

namespace PenStateLibrary
{
    /// <summary>
    /// Interaction logic for PenStateControl.xaml
    /// </summary>
    public partial class PenStateControl : UserControl
    {
        public PenStateControl(StateViewModel model)
        {
            InitializeComponent();
            DataContext = model;
        }

        private void ButtonBase_OnClick(object sender, RoutedEventArgs e)
        {
            // If the control is not in a window, GetWindow yields null and ShowPairingWindow
            // leaves any existing owner unchanged.
            PenPairingWindow.ShowPairingWindow(Window.GetWindow(this));
        }
    }
}
