/*
 * Hosts per-user tool menus on the uxRoot panel, along with a shared button for opening a menu.
 * CreateToolMenu gets the user's view model from ToolMenuViewModels, then either reuses that
 * user's live menu, recycles a hidden one from _toolMenuViewCache or builds a new one. Removing or
 * displacing a menu hides it and puts it in the cache while leaving it in uxRoot. Because
 * GetToolMenu skips cached menus, a cached menu belongs to nobody. Bubbling grab, hidden and moved
 * events from ToolMenu are handled here: they hand menus between users and keep the open button
 * visible only while no menu is visible.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Qualadex.Menu;
using InputFramework.WPFDevices;
using InputFramework.MultiUserControls.Controls;
using InputFramework.MultiUserControls.Utilities;
using InputFramework.MultiUserControls.Interfaces;
using InputFramework.MultiUserControls.Ink;
using Qualadex.UndoRedo;
using InputFramework.MultiUserControls;
using System.Windows.Controls.Primitives;
using InputFramework.MultiUserControls.Touch;

namespace Qualadex.ToolMenu
{
	/// <summary>
	/// Interaction logic for ToolMenuCanvas.xaml
	/// </summary>
	public partial class ToolMenuCanvas : UserControl
	{
		public ToolMenuCanvas()
		{
			InitializeComponent();

            // Handlers are registered on this control, so these bubbling events from any ToolMenu
            // beneath it reach here.
            this.AddHandler(Qualadex.ToolMenu.ToolMenu.RequestMenuGrabEvent, new Qualadex.ToolMenu.ToolMenu.MenuGrabRoutedEventHandler(this.OnRequestToolMenuGrabEvent));
            this.AddHandler(Qualadex.ToolMenu.ToolMenu.MenuHiddenEvent, new RoutedEventHandler(this.OnMenuHidden));
            this.AddHandler(Qualadex.ToolMenu.ToolMenu.MenuMovedEvent, new RoutedEventHandler(this.OnMenuMoved));
		}

        /// <summary>
        /// Must be set before menus can be created; while it is null, CreateToolMenu returns null
        /// and the enable and disable methods throw.
        /// </summary>
        public ToolMenuViewModelFactory ToolMenuViewModels { get; set; }
        /// <summary>
        /// ToolMenuViewModel needed for the Keyboard test
        /// </summary>
        public ToolMenuViewModel KeyboardTestViewModel { get; private set; }

        /// <summary>
        /// Hidden menus waiting for reuse. They stay children of uxRoot, so membership in this
        /// list, not presence in the panel, marks a menu as free.
        /// </summary>
        private readonly List<ToolMenu> _toolMenuViewCache = new List<ToolMenu>();

        private bool _showOpenToolMenuButton;
        /// <summary>
        /// Setting this re-evaluates the open button at once; the button shows only when this is
        /// true and no menu is visible.
        /// </summary>
        public bool ShowOpenToolMenuButton
        {
            get { return _showOpenToolMenuButton; }
            set
            {
                _showOpenToolMenuButton = value;
                CheckAndUpdateVisibilityOfOpenMenuButton();
            }
        }

        public ICommand OpenToolMenuCommand
        {
            get { return uxOpenToolMenuButton.Command; }
            set { uxOpenToolMenuButton.Command = value; }
        }

        /// <summary>
        /// Re-applies the open-button rule once initialization completes.
        /// </summary>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            CheckAndUpdateVisibilityOfOpenMenuButton();
        }

		#region GetToolMenu
		public ToolMenu GetToolMenu(InputDevice device)
		{
			// Only touch point devices carry a user here; any other device, or null, gives null.
			WPFTouchPointDevice pointDevice = device as WPFTouchPointDevice;
			if (pointDevice != null)
			{
				return GetToolMenu(pointDevice.User);
			}
			return null;
		}
		#endregion
		#region GetToolMenu
		/// <summary>
		/// Returns the first non-cached menu whose User matches, or null. As a side effect it
		/// stores that menu's VM in KeyboardTestViewModel; a null result leaves that property
		/// unchanged.
		/// </summary>
		public ToolMenu GetToolMenu(InteractingUser user)
		{
			ToolMenu view = null;
			foreach (UIElement element in uxRoot.Children)
			{
				if (element is ToolMenu)
				{
					ToolMenu toolMenuView = element as ToolMenu;
					if (toolMenuView.User == user)
					{
                        if (!_toolMenuViewCache.Contains(toolMenuView))
                        {
                            view = toolMenuView;
                            KeyboardTestViewModel = toolMenuView.VM;
                            break;
                        }
					}
				}
			}
			return view;
		}
		#endregion

		#region public ToolMenu CreateToolMenu(Point screenPoint, WPFTouchPointDevice device, bool showMenu = true)
        /// <summary>
        /// device must not be null, since its User is read right away. Returns null when no factory
        /// is set or when the factory gives no model for the user, such as the primary touch user
        /// while the touch menu is disabled.
        /// </summary>
        public ToolMenu CreateToolMenu(Point screenPoint, WPFTouchPointDevice device, bool showMenu = true)
		{
            if (this.ToolMenuViewModels == null)
            {
                return null;
            }

            var model = this.ToolMenuViewModels.Get(device.User);
            if (model == null)
            {
                return null;
            }

			ToolMenu toolMenu = this.GetToolMenu(device);
            bool newCreation = false;
            if (toolMenu == null)
			{
                // Recycles the earliest cached menu and rebinds it to this user's model with Grab
                // instead of constructing a new control.
                if (_toolMenuViewCache.Count > 0)
                {
                    toolMenu = _toolMenuViewCache[0];
                    _toolMenuViewCache.Remove(toolMenu);
                    toolMenu.Grab(model);
                }
                else
                {
				    toolMenu = new ToolMenu(model);
                }
				
				// A recycled menu is still in uxRoot, so only a freshly built one gets added.
				if (!uxRoot.Children.Contains(toolMenu))
				{
					uxRoot.Children.Add(toolMenu);
				}
                newCreation = true;
			}

            // A fresh menu with showMenu false is hidden and left unpositioned; an existing menu
            // with showMenu false is left exactly as it was.
            if (newCreation && !showMenu)
            {
                // hide so it is ready to show later
                toolMenu.HideToolMenu();
            }
            else
            {
                if (showMenu)
                {
                    Telemetry.TelemetryHelper.Instance.TrackToolMenuEvent("Show");

                    TransformGroup transformGroup = new TransformGroup();
                    TransformCollection transforms = transformGroup.Children;
                    // Converts the screen point into uxRoot coordinates and replaces any earlier
                    // transform, so the menu's origin lands at the touch point; e.g. screen (500,
                    // 300) over a uxRoot whose top-left sits at screen (100, 50) gives a translate
                    // of (400, 250), assuming no scaling.
                    transforms.Add(new TranslateTransform(this.uxRoot.PointFromScreen(screenPoint).X, this.uxRoot.PointFromScreen(screenPoint).Y));
                    toolMenu.RenderTransform = transformGroup;
                }
                
                // A visible menu is still repositioned, but ShowToolMenu is called only when the
                // menu is hidden.
                if (showMenu && !toolMenu.IsVisible)
                {
                    toolMenu.ShowToolMenu();
                }
            }
			return toolMenu;
		}
		#endregion
		#region public void RemoveToolMenu(InteractingUser user)
        /// <summary>
        /// Hides the user's menu and caches it for reuse. Because GetToolMenu skips cached menus, a
        /// second call for the same user finds nothing, so the cache gets no duplicates.
        /// </summary>
        public void RemoveToolMenu(InteractingUser user)
		{
			ToolMenu toolMenu = this.GetToolMenu(user);
			if (toolMenu != null)
			{
                // hide the tool menu and add it to the cache, we aren't going to remove it from the uxRoot children collection
                // since adding/removing from it is causing performance issues
                toolMenu.HideToolMenu();
                _toolMenuViewCache.Add(toolMenu);
			}
		}
		#endregion

		/// <summary>
		/// Unlike RemoveToolMenu, this also collapses each menu and does not cache it, so
		/// GetToolMenu still returns these menus for their users.
		/// </summary>
		public void HideAllToolMenus()
		{
			foreach (UIElement element in this.uxRoot.Children)
			{
				if (element is ToolMenu)
				{
					ToolMenu toolMenu = element as ToolMenu;
					toolMenu.HideToolMenu();
					toolMenu.Visibility = Visibility.Collapsed;
				}
			}
		}

        /// <summary>
        /// Uses IsVisible, which also turns false when uxRoot or an ancestor is hidden, not only
        /// when the menu's own Visibility is.
        /// </summary>
        public bool AnyToolMenuVisible()
        {
            foreach (UIElement element in this.uxRoot.Children)
            {
                ToolMenu toolMenu = element as ToolMenu;
                if (toolMenu != null && toolMenu.IsVisible)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Disables display of the touch user ToolMenu
        /// </summary>
        public void DisableTouchToolMenu()
        {
            if (this.ToolMenuViewModels == null)
            {
                throw new InvalidOperationException("ToolMenuViewModels is null");
            }

            // make sure menu is removed
            this.RemoveToolMenu(InteractingUser.PrimaryMultiTouchUser);
            // Removing first hides and caches the primary touch user's menu. Once the flag is
            // cleared, the factory returns null for that user, so CreateToolMenu makes no new menu
            // for them.
            this.ToolMenuViewModels.IsTouchUserMenuEnabled = false;
        }

        /// <summary>
        /// Enables the touch user menu
        /// </summary>
        public void EnableTouchToolMenu()
        {
            if (this.ToolMenuViewModels == null)
            {
                throw new InvalidOperationException("ToolMenuViewModels is null");
            }
            // Only the flag changes; no menu appears until CreateToolMenu is called again.
            this.ToolMenuViewModels.IsTouchUserMenuEnabled = true;
        }

        #region private event handling and other private methods
        private void OnRequestToolMenuGrabEvent(object sender, MenuGrabRoutedEventArgs args)
        {
            if (this.ToolMenuViewModels == null)
            {
                return;
            }

            // Acts only on a hand-over between two users; a grab with either owner null is
            // ignored.
            if (args.OldOwner != null && args.NewOwner != null)
            {
                ToolMenu menuToHide = null;
                foreach (UIElement element in this.uxRoot.Children)
                {
                    ToolMenu toolMenu = element as ToolMenu;
                    // Looks for a different menu already owned by the new owner; if there are
                    // several, the last one in panel order is the one hidden.
                    if (toolMenu != null && toolMenu != args.Source && toolMenu.User == args.NewOwner)
                    {
                        menuToHide = toolMenu;
                    }
                }
                // Hiding it leaves the new owner with a single live menu once the grabbed menu is
                // rebound to them.
                if (menuToHide != null)
                {
                    menuToHide.HideToolMenu();
                    // add the menu that we are hiding to the cache so we will re-use it later instead of having to create a new menu
                    if (!_toolMenuViewCache.Contains(menuToHide))
                    {
                        _toolMenuViewCache.Add(menuToHide);
                    }
                }

                var viewModel = this.ToolMenuViewModels.Get(args.NewOwner);
                if( viewModel != null )
                {
                    // The grab and the history hand-off happen only when the factory yields a
                    // model, which it does not for the primary touch user while the touch menu is
                    // disabled; the other menu has been hidden either way.
                    args.ToolMenu.Grab(viewModel);
                    this.ToolMenuViewModels.OnMenusGrabbed(args.NewOwner, args.OldOwner);
                }
            }
        }

        /// <summary>
        /// Hiding or moving a menu can change AnyToolMenuVisible, so both handlers re-run the
        /// open-button rule.
        /// </summary>
        private void OnMenuHidden(object sender, RoutedEventArgs e)
        {
            this.CheckAndUpdateVisibilityOfOpenMenuButton();
        }

        private void OnMenuMoved(object sender, RoutedEventArgs e)
        {
            this.CheckAndUpdateVisibilityOfOpenMenuButton();
        }

        private void CheckAndUpdateVisibilityOfOpenMenuButton()
        {
            if (this.ShowOpenToolMenuButton && !this.AnyToolMenuVisible())
            {
                this.uxOpenToolMenuButton.Visibility = Visibility.Visible;
            }
            else
            {
                this.uxOpenToolMenuButton.Visibility = Visibility.Collapsed;
            }
        }
        #endregion
    }
}
