/*
 * Runs the app menu's exit page. Opening the page closes the application at once if the session
 * has not been modified. Otherwise the user chooses: Yes saves and then closes, No closes without
 * saving, and Cancel goes back to the page that was open before. When no file name exists yet, Yes
 * cannot quick-save, so it marks Close as the app menu's pending command and moves to the "Save
 * as" page. OnAppMenuContentSwitched records which item was open when this page was entered, and
 * Cancel returns to it.
 */
using InputFramework.MultiUserControls.Controls.AppMenu.AppMenuDefaultPages;
using InputFramework.MultiUserControls.Utilities;
using InputFramework.WPFDevices;
using Pinboard.AppMenu;
using System.Windows;
using static InputFramework.MultiUserControls.Controls.AppMenu.AppMenuViewModel;

namespace Pinboard.AppMenu
{
    /// <summary>
    /// Interaction logic for ExitContent.xaml
    /// </summary>
    public partial class ExitContent : AppMenuContentPage
    {
        /// <summary>
        /// Set only when the menu switches to this page. It stays null until then, so a Cancel
        /// before any switch sets the selection to null.
        /// </summary>
        AppMenuItem _previousMenuItem = null;

        public ExitContent()
        {
            InitializeComponent();
        }

        #region Overrides

        /// <summary>
        /// Handles app menu commands
        /// </summary>
        /// <param name="oldContent">The old content.</param>
        /// <param name="newContent">The new content.</param>
        public override void OnAppMenuContentSwitched(AppMenuItem oldContent, AppMenuItem newContent)
        {
            base.OnAppMenuContentSwitched(oldContent, newContent);

            // Only a switch to this page records the old item. Switches between other pages leave
            // the stored item unchanged.
            if (newContent?.Content != null && newContent.Content.Equals(this))
            {
                _previousMenuItem = oldContent;
            }
        }

        public override void OnActivate()
        {
            if (!ViewModelManager.Instance.HasBeenModified)
            {
                CommandHelper.ExecuteCommand(ViewModelManager.Instance.CloseApplication, new CommandParameterObject(UserContext.CurrentDevice, "Force"));
            }
        }

        #endregion

        private void YesButton_Click(object sender, RoutedEventArgs e)
        {
            // A null FileName means there is no target for QuickSave, so the user is sent to "Save
            // as" instead.
            if (ViewModelManager.Instance.FileName != null)
            {
                CommandHelper.ExecuteCommand(ViewModelManager.Instance.QuickSave, new CommandParameterObject());
                CommandHelper.ExecuteCommand(ViewModelManager.Instance.CloseApplication, new CommandParameterObject(UserContext.CurrentDevice, "Force"));
            }
            else
            {

                AppMenuContentManager.Instance.CurrentAppMenu.PendingCommand = AppMenuContentManager.AppMenuContentBase.AppMenuCommands.Close;
                CurrentSelectedItem = GetAppMenuItemByName("Save as");
            }
        }

        private void NoButton_Click(object sender, RoutedEventArgs e)
        {
            CommandHelper.ExecuteCommand(ViewModelManager.Instance.CloseApplication, new CommandParameterObject(UserContext.CurrentDevice, "Force"));
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Clears only a pending Close, so any other pending command is kept when the user
            // cancels.
            if (AppMenuContentManager.Instance.CurrentAppMenu.PendingCommand == AppMenuContentManager.AppMenuContentBase.AppMenuCommands.Close)
            {
                AppMenuContentManager.Instance.CurrentAppMenu.PendingCommand = null;
            }
            CurrentSelectedItem = _previousMenuItem;
        }
    }
}
