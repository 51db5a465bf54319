/*
 * A touch context menu whose two entries copy or export the object it was shown for. Show stores
 * that object, snaps the menu to the hidden state, runs the animated expand at application-idle
 * priority, and rebuilds the entries so their labels match the object's type. Hide collapses the
 * menu again, and tapping an entry that has a command also hides it.
 */
using InputFramework.MultiUserControls.Menu;
using Paper.ViewModel;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace Paper
{
    public partial class PaperAppContextMenu : UserControl
    {
        public PaperAppContextMenu()
        {
            InitializeComponent();

            // Starts collapsed without animation, so the menu appears only through Show.
            VisualStateManager.GoToState(this, vsHidden.Name, false);

            InitializeContextMenu();
        }

        protected object ViewModel { get; set; }

        public void Show(object dataContext)
        {
            this.ViewModel = dataContext;

            // Resetting to hidden first makes the expand below replay even when the menu is
            // already open.
            VisualStateManager.GoToState(this, vsHidden.Name, false);

            // Invoke blocks until the dispatcher reaches idle priority, so the expand animation
            // starts only after pending layout and render work.
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.ApplicationIdle,
                new Action(() =>
                {
                    VisualStateManager.GoToState(this, vsExpanded.Name, true);
                })
            );

            InitializeContextMenu();
        }

        public void Hide(bool instantHide = false)
        {
            VisualStateManager.GoToState(this, vsHidden.Name, (!instantHide));
        }

        private void InitializeContextMenu()
        {
            string itemName = "Content";
            // Falls back to Content when the view model is null, as it is in the constructor, or
            // of any other type.
            if (this.ViewModel is PageViewModel)
                itemName = "Page";
            else if (this.ViewModel is GroupViewModel)
                itemName = "Group";

            this.uxMenuItemsList.ItemsSource = new MenuEntryCollection()
            {
                new MenuEntry("Copy " + itemName, new BitmapImage(new Uri(@"..\..\Resources\Icons\Duplicate.png", UriKind.Relative)), MainWindow.CopyCommand),
                new MenuEntry("Export " + itemName + "...", new BitmapImage(new Uri(@"..\..\Resources\Icons\Save.png", UriKind.Relative)), MainWindow.ExportCommand),
            };
        }

        #region Event Handlers
        private void OnAppMenuButtonClick(object sender, RoutedEventArgs e)
        {
            var btn = sender as InputFramework.MultiUserControls.Controls.Button;
            if (btn != null)
            {
                if ((btn.Command) != null)
                {
                    this.Hide(false);
                }
            }
        }

        private void OnContextMenuPreviewTouchDown(object sender, TouchEventArgs e)
        {
            // Capture events on the menu
            e.TouchDevice.Capture(this);
        }

        private void OnContextMenuTouchUp(object sender, TouchEventArgs e)
        {
            e.TouchDevice.Capture(null);
        }
        #endregion Event Handlers
    }
}
