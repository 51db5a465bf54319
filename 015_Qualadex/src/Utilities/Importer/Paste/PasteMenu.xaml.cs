using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace Qualadex.Utilities.Importer.Paste
{
    /// <summary>
    /// The small menu a tap opens when the clipboard holds something pasteable: paste, or clear the
    /// clipboard. Both commands get the menu as parameter, so the paste can be placed where the
    /// menu is. The menu is added collapsed and shows itself once it is loaded.
    /// </summary>
    public partial class PasteMenu : UserControl
    {
        public PasteMenu(ICommand paste, ICommand clear)
        {
            InitializeComponent();

            uxPasteButton.Command = paste;
            uxPasteButton.CommandParameter = this;
            uxClearButton.Command = clear;
            uxClearButton.CommandParameter = this;

            Loaded += OnLoaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            Dispatcher.BeginInvoke((Action)(() => Visibility = Visibility.Visible), DispatcherPriority.Input);
        }
    }
}
