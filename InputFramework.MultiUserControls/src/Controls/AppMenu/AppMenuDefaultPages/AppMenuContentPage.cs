using System;
using System.Windows.Controls;
using static InputFramework.MultiUserControls.Controls.AppMenu.AppMenuViewModel;

namespace InputFramework.MultiUserControls.Controls.AppMenu.AppMenuDefaultPages
{
    /// <summary>
    /// A page of the app menu. The menu (AppMenu, set when the page's entry is added) raises Activating, calls
    /// OnActivate and raises Activated when the page opens, calls OnDeactivate when it closes, and tells every
    /// page of each switch through OnAppMenuContentSwitched. A page moves the menu to another entry through
    /// CurrentSelectedItem.
    /// </summary>
    public class AppMenuContentPage : UserControl
    {
        public event EventHandler Activating;

        public event EventHandler Activated;

        /// <summary>
        /// The menu that holds the page's entry; null while it is in none.
        /// </summary>
        public AppMenuViewModel AppMenu { get; internal set; }

        public AppMenuItem CurrentSelectedItem
        {
            get { return this.AppMenu?.CurrentSelectedItem; }
            set
            {
                if (this.AppMenu != null)
                {
                    this.AppMenu.CurrentSelectedItem = value;
                }
            }
        }

        public AppMenuItem GetAppMenuItemByName(string name)
        {
            return this.AppMenu?.GetAppMenuItemByName(name);
        }

        public virtual void OnActivate()
        {
        }

        public virtual void OnDeactivate()
        {
        }

        public virtual void OnAppMenuContentSwitched(AppMenuItem oldContent, AppMenuItem newContent)
        {
        }

        internal void Activate()
        {
            this.Activating?.Invoke(this, EventArgs.Empty);
            this.OnActivate();
            this.Activated?.Invoke(this, EventArgs.Empty);
        }

        internal void Deactivate()
        {
            this.OnDeactivate();
        }
    }
}
