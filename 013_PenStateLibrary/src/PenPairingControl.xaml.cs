/*
 * Creates its own PenPairingViewModel as the data context and disposes it when the control
 * unloads, tying the view model's lifetime to the control being loaded.
 */
using System.Windows;
using System.Windows.Controls;
using PenStateLibrary.ViewModel;

namespace PenStateLibrary
{
    /// <summary>
    /// Interaction logic for PenPairingControl.xaml
    /// </summary>
    public partial class PenPairingControl : UserControl
    {
        public PenPairingControl()
        {
            InitializeComponent();
            var viewModel = new PenPairingViewModel();
            DataContext = viewModel;
            Unloaded += (sender, args) => viewModel.Dispose();
        }
    }
}
