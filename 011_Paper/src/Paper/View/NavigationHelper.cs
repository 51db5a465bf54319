/*
 * Drives navigation among six panels of the main window: the page overview, a group overview, a
 * temporary group overview, a single page view, a temporary single page view and a filter panel.
 * Each public method moves panels between the "Visible" and "Hidden" visual states, sets their
 * IsActive flags, reconfigures the quick access bar items and hands the pages now in view to
 * UpdateContextMenuEntries. The IsActive flags and the prevPanel field are the shared state. Later
 * calls branch on them to decide where back navigation returns and which page list next and
 * previous step through. Handlers registered in the constructor hide the remaining panels whenever
 * one raises SwitchedToVisibleState.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using InputFramework.MultiUserControls.Controls;
using InputFramework.MultiUserControls.Controls.AppMenu;
using Paper.Resources.i18n;
using Paper.ViewModel;
using Paper.ViewModel.Context;

namespace Paper.View
{
    /// <summary>
    /// Owns no panels; every method reads and writes the named panels and QuickAccessBarContent of
    /// the MainWindow passed in. The constructor already dereferences all six panels, so it can
    /// only run once they exist. Visual state and IsActive are tracked separately, and a panel can
    /// be active while hidden. The branching below reads IsActive, not what is on screen.
    /// </summary>
    public class NavigationHelper
    {
        MainWindow mainWindow;

        /// <summary>
        /// The overview a single page or group was last entered from. Besides the constructor, only
        /// NavigateToPageOverviewPanel, NavigateToGroupOverviewPanel, NavigateToFilterPanel and
        /// NavigateBackFromGroupOverviewPanel assign it. The temporary group methods leave it
        /// untouched, so after a temporary group closes, the back logic returns to whichever
        /// overview was recorded before. GetNavigatablePages also reads it to choose the page list
        /// for stepping.
        /// </summary>
        NavigationPanels prevPanel;
        
        /// <summary>
        /// Lists only overviews; single page panels are never recorded as a return target.
        /// </summary>
        enum NavigationPanels
        {
            PageOverview,
            GroupOverview,
            TempGroupOverview,
            FilteredOverview
        }

        /// <summary>
        /// Marks the page overview active and records it as the previous overview. Other panels'
        /// IsActive flags, all visual states and the quick access bar are left as they are.
        /// </summary>
        public NavigationHelper(MainWindow mainWindow)
        {
            this.mainWindow = mainWindow;

            this.prevPanel = NavigationPanels.PageOverview;
            this.mainWindow.uxPageOverviewPanel.IsActive = true;

            // All six panels share one handler. When a panel reports it has switched to visible,
            // the others are put into "Hidden". This lets show methods such as
            // NavigateToGroupOverviewPanel move only their target panel to "Visible" and leave the
            // rest to this handler, which changes no IsActive flag. The cast assumes each sender
            // implements IItemPanel.
            this.mainWindow.uxPageOverviewPanel.SwitchedToVisibleState += (sender, __) => { HideAllOtherPanels((IItemPanel)sender); };
            this.mainWindow.uxGroupOverviewPanel.SwitchedToVisibleState += (sender, __) => { HideAllOtherPanels((IItemPanel)sender); };
            this.mainWindow.uxTempGroupOverviewPanel.SwitchedToVisibleState += (sender, __) => { HideAllOtherPanels((IItemPanel)sender); };
            this.mainWindow.uxSinglePagePanel.SwitchedToVisibleState += (sender, __) => { HideAllOtherPanels((IItemPanel)sender); };
            this.mainWindow.uxTempSinglePagePanel.SwitchedToVisibleState += (sender, __) => { HideAllOtherPanels((IItemPanel)sender); };
            this.mainWindow.uxFilterPanel.SwitchedToVisibleState += (sender, __) => { HideAllOtherPanels((IItemPanel)sender); };
        }

        /// <summary>
        /// Returns to the top level. Unlike the other show methods, it deactivates every panel and
        /// hides the other five explicitly rather than relying only on the visibility handler, so
        /// no group, filter or single page stays active. useTransition applies to every state
        /// change made here.
        /// </summary>
        public void NavigateToPageOverviewPanel(bool useTransition)
        {
            this.prevPanel = NavigationPanels.PageOverview;
            // The Visibility property is set directly as well as the visual state; the other
            // methods only change visual states.
            this.mainWindow.uxPageOverviewPanel.Visibility = System.Windows.Visibility.Visible;
            System.Windows.VisualStateManager.GoToElementState(mainWindow.uxPageOverviewPanel, "Visible", useTransition);
            // Deactivation has to come before the next line, otherwise clearing all flags would
            // also clear the page overview's.
            DeactivateAllPanels();
            this.mainWindow.uxPageOverviewPanel.IsActive = true;
            System.Windows.VisualStateManager.GoToElementState(mainWindow.uxGroupOverviewPanel, "Hidden", useTransition);
            System.Windows.VisualStateManager.GoToElementState(mainWindow.uxTempGroupOverviewPanel, "Hidden", useTransition);
            System.Windows.VisualStateManager.GoToElementState(mainWindow.uxSinglePagePanel, "Hidden", useTransition);
            System.Windows.VisualStateManager.GoToElementState(mainWindow.uxTempSinglePagePanel, "Hidden", useTransition);
            System.Windows.VisualStateManager.GoToElementState(mainWindow.uxFilterPanel, "Hidden", useTransition);
            // Shows the overview item (and so hides HomeItem) and hides every other item,
            // including CloseItem through the default parameter. Only the overview item is
            // expanded.
            SetVisibilityOfQuickAccessMenuItems(overviewVisibility: true, groupedByVisibility: false, groupVisibility: false, tempGroupVisibility: false, pageVisibility: false);
            SetExpandedOfQuickAccessMenuItems(overviewExpanded: true, groupedByExpanded: false, groupExpanded: false, tempGroupExpanded: false, pageExpanded: false);

            // NavigateToFilterPanel hides the ungroup item; coming back to the top level restores
            // it. A missing item is ignored.
            var ungroupMenuItem = mainWindow.QuickAccessBarContent.FindItemByName("UngroupItem");
            if (ungroupMenuItem != null)
            {
                ungroupMenuItem.IsVisible = true;
            }

            // Passes null rather than a page list, as every overview-level method here does.
            mainWindow.UpdateContextMenuEntries(null);
        }

        /// <summary>
        /// Opens a group in its own panel on top of the current one. It records GroupOverview, so a
        /// single page opened from here and then closed comes back to this panel, and next and
        /// previous step through this group's pages. Other panels are not deactivated. In
        /// particular, an active filter panel stays active and switches the bar to its filtered
        /// layout.
        /// </summary>
        public void NavigateToGroupOverviewPanel(GroupViewModel groupViewModel, System.Windows.UIElement source, bool useTransition)
        {
            this.prevPanel = NavigationPanels.GroupOverview;
            // The source element's top left corner, converted to window coordinates, becomes the
            // centre of the panel's scale transform, so any scaling in the transition is centred
            // there. For example, an element whose corner sits 300 pixels right of and 120 below
            // the window origin gives CenterX 300 and CenterY 120.
            System.Windows.Point p = source.TranslatePoint(new System.Windows.Point(), mainWindow);
            this.mainWindow.uxGroupOverviewPanel.ScaleTrans.CenterX = p.X;
            this.mainWindow.uxGroupOverviewPanel.ScaleTrans.CenterY = p.Y;
            

            // The view box and outer grid get the application grid's current ActualWidth and
            // ActualHeight as fixed values. They fill the area at its present size, and a later
            // resize does not update them.
            this.mainWindow.uxGroupOverviewPanel.uxItemViewBox.Width = mainWindow.uxApplicationGrid.ActualWidth;
            this.mainWindow.uxGroupOverviewPanel.uxItemViewBox.Height = mainWindow.uxApplicationGrid.ActualHeight;

            this.mainWindow.uxGroupOverviewPanel.uxItemOutterGrid.Width = mainWindow.uxApplicationGrid.ActualWidth;
            this.mainWindow.uxGroupOverviewPanel.uxItemOutterGrid.Height = mainWindow.uxApplicationGrid.ActualHeight;
            
            this.mainWindow.uxGroupOverviewPanel.uxItemGrid.IsHitTestVisible = true;
            // Empties the item grid before the new view model is assigned and ReOrderGroup runs,
            // so elements from a previously opened group are not left in it.
            this.mainWindow.uxGroupOverviewPanel.uxItemGrid.Children.Clear();

            this.mainWindow.uxGroupOverviewPanel.ViewModel = groupViewModel;
            this.mainWindow.uxGroupOverviewPanel.ReOrderGroup(false, true);

            System.Windows.VisualStateManager.GoToElementState(mainWindow.uxGroupOverviewPanel, "Visible", useTransition);
            this.mainWindow.uxGroupOverviewPanel.IsActive = true;

            // With a filter active, the bar shows the grouped-by and close items in place of the
            // overview item; otherwise the overview item stays visible. In both cases the group
            // item is shown, expanded and labelled with the group's label.
            if (this.mainWindow.uxFilterPanel.IsActive)
            {
                SetVisibilityOfQuickAccessMenuItems(overviewVisibility: false, groupedByVisibility: true, groupVisibility: true, tempGroupVisibility: false, pageVisibility: false, exitPresentationVisibility: true);
                SetExpandedOfQuickAccessMenuItems(overviewExpanded: false, groupedByExpanded: false, groupExpanded: true, tempGroupExpanded: false, pageExpanded: false);
                SetGroupLabelToQuickAccessMenuItem(groupViewModel.Label);
                
            }
            else
            {
                SetVisibilityOfQuickAccessMenuItems(overviewVisibility: true, groupedByVisibility: false, groupVisibility: true, tempGroupVisibility: false, pageVisibility: false, exitPresentationVisibility: false);
                SetExpandedOfQuickAccessMenuItems(overviewExpanded: false, groupedByExpanded: false, groupExpanded: true, tempGroupExpanded: false, pageExpanded: false);
                SetGroupLabelToQuickAccessMenuItem(groupViewModel.Label);
                
            }

            // Hands the context menu a new list copied from the group's pages, so later changes to
            // the group's collection do not alter the list passed here.
            mainWindow.UpdateContextMenuEntries(new List<PageViewModel>(groupViewModel.Pages));
        }

        
        /// <summary>
        /// Shows the temporary group and rebuilds its item grid from groupViewModel on every call,
        /// whether the panel is already visible or not. prevPanel is not changed, so closing the
        /// temporary group later returns to the previously recorded overview.
        /// </summary>
        public void NavigateToTempGroupOverviewPanel(GroupViewModel groupViewModel, System.Windows.UIElement source, bool useTransition, bool IsFromClick = false)
        {
            this.mainWindow.uxTempGroupOverviewPanel.uxItemGrid.Children.Clear();
            this.mainWindow.uxTempGroupOverviewPanel.ViewModel = groupViewModel;
            this.mainWindow.uxTempGroupOverviewPanel.ReOrderGroup(true, true);

            // If the user clicked the elements on the toolbar,a TempSinglePagePanel is to be closed or TempGroupOverviewPanel is to be Toggled
            if (this.mainWindow.uxTempGroupOverviewPanel.VisibilityState.CurrentState.Name == "Visible")
            {
                
                //When returing from the single page view of temp group,navigate back to the overview of temp group
                if (this.mainWindow.uxTempSinglePagePanel.VisibilityState.CurrentState.Name == "Visible")
                {
                    System.Windows.VisualStateManager.GoToElementState(mainWindow.uxTempSinglePagePanel, "Hidden", useTransition);
                    this.mainWindow.uxTempSinglePagePanel.IsActive = false;
                    
                    // The temporary single page is closed, leaving only the temporary group item
                    // on the bar. Expansion is not changed in this branch.
                    SetVisibilityOfQuickAccessMenuItems(overviewVisibility: false, groupedByVisibility: false, groupVisibility: false, tempGroupVisibility: true, pageVisibility: false, exitPresentationVisibility:false);
                }
                else if (IsFromClick)
                {
                    // Toggle: if the temporary group item is already expanded, every item is
                    // collapsed; otherwise only that item is expanded. When the item is missing,
                    // IsExpanded returns false, so the call expands.
                    if (IsExpanded("TempGroupItem"))
                    {
                        SetExpandedOfQuickAccessMenuItems(overviewExpanded: false, groupedByExpanded: false, groupExpanded: false, tempGroupExpanded: false, pageExpanded: false);
                    }
                    else {
                        SetExpandedOfQuickAccessMenuItems(overviewExpanded: false, groupedByExpanded: false, groupExpanded: false, tempGroupExpanded: true, pageExpanded: false);
                    }
                }

            } else
            {
                // First opening: same geometry setup as NavigateToGroupOverviewPanel, then the
                // panel goes visible and active. Other panels keep their IsActive flags, which is
                // what lets NavigateBackFromTempGroupOverviewPanel find an open single page
                // underneath.
                System.Windows.Point p = source.TranslatePoint(new System.Windows.Point(), mainWindow);
                this.mainWindow.uxTempGroupOverviewPanel.ScaleTrans.CenterX = p.X;
                this.mainWindow.uxTempGroupOverviewPanel.ScaleTrans.CenterY = p.Y;
                

                this.mainWindow.uxTempGroupOverviewPanel.uxItemViewBox.Width = mainWindow.uxApplicationGrid.ActualWidth;
                this.mainWindow.uxTempGroupOverviewPanel.uxItemViewBox.Height = mainWindow.uxApplicationGrid.ActualHeight;
                
                this.mainWindow.uxTempGroupOverviewPanel.uxItemOutterGrid.Width = mainWindow.uxApplicationGrid.ActualWidth;
                this.mainWindow.uxTempGroupOverviewPanel.uxItemOutterGrid.Height = mainWindow.uxApplicationGrid.ActualHeight;
                
                this.mainWindow.uxTempGroupOverviewPanel.uxItemGrid.IsHitTestVisible = true;

                System.Windows.VisualStateManager.GoToElementState(mainWindow.uxTempGroupOverviewPanel, "Visible", useTransition);
                this.mainWindow.uxTempGroupOverviewPanel.IsActive = true;

                // The close item is shown and every submenu collapsed. The overview and group
                // items are hidden while the temporary group is on top.
                SetVisibilityOfQuickAccessMenuItems(overviewVisibility: false, groupedByVisibility: false, groupVisibility: false, tempGroupVisibility:true , pageVisibility: false,exitPresentationVisibility:true);
                SetExpandedOfQuickAccessMenuItems(overviewExpanded:false,groupedByExpanded:false,groupExpanded:false,tempGroupExpanded:false,pageExpanded:false);
                
            }
            
            // Runs in every branch, including the visible-panel branch that changes nothing else,
            // so the context menu always gets the temporary group's current pages.
            mainWindow.UpdateContextMenuEntries(new List<PageViewModel>(groupViewModel.Pages));

        }

        /// <summary>
        /// Opens a page full screen. While the temporary group panel is active, the call is passed
        /// to NavigateToTempSinglePagePanel, so callers need not know which single page panel
        /// applies. The bar depends on where the page came from: with a filter active it shows
        /// grouped-by, group, page and close. From the page overview it shows overview and page,
        /// and from anywhere else it adds the group item.
        /// </summary>
        public void NavigateToSinglePagePanel(PageViewModel pageViewModel, System.Windows.UIElement source, bool useTransition)
        {
            // source is required because its position becomes the scale centre. The check comes
            // before the temporary group redirect, so a null source is rejected on both paths.
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }

            if (this.mainWindow.uxTempGroupOverviewPanel.IsActive)
            {
                this.NavigateToTempSinglePagePanel(pageViewModel, source, useTransition);
                return;
            }

            System.Windows.Point p = source.TranslatePoint(new System.Windows.Point(), mainWindow);
            this.mainWindow.uxSinglePagePanel.ScaleTrans.CenterX = p.X;
            this.mainWindow.uxSinglePagePanel.ScaleTrans.CenterY = p.Y;
            // DataContext and Page both receive the page, so bindings and the panel's Page
            // property refer to the same view model.
            this.mainWindow.uxSinglePagePanel.DataContext = pageViewModel;
            this.mainWindow.uxSinglePagePanel.Page = pageViewModel;

            System.Windows.VisualStateManager.GoToElementState(mainWindow.uxSinglePagePanel, "Visible", useTransition);
            this.mainWindow.uxSinglePagePanel.IsActive = true;
            
            if (this.mainWindow.uxFilterPanel.IsActive) {
                SetVisibilityOfQuickAccessMenuItems(overviewVisibility:false,groupedByVisibility:true,groupVisibility:true,tempGroupVisibility:false,pageVisibility:true,exitPresentationVisibility:true);
            }
            else if (this.prevPanel == NavigationPanels.PageOverview)
            {
                SetVisibilityOfQuickAccessMenuItems(overviewVisibility: true, groupedByVisibility: false, groupVisibility: false, tempGroupVisibility: false, pageVisibility: true, exitPresentationVisibility: false);
            }
            else
            {
                SetVisibilityOfQuickAccessMenuItems(overviewVisibility: true, groupedByVisibility: false, groupVisibility: true, tempGroupVisibility: false, pageVisibility: true, exitPresentationVisibility: false);
            }
            
            // Every branch ends with only the page submenu expanded.
            SetExpandedOfQuickAccessMenuItems(overviewExpanded: false, groupedByExpanded: false, groupExpanded: false, tempGroupExpanded: false, pageExpanded: true);

            List<PageViewModel> viewModels = new List<PageViewModel>();
            viewModels.Add(pageViewModel);
            this.mainWindow.UpdateContextMenuEntries(viewModels);
            
            // Zoom is reset on every opening, including steps made through NavigateToNextPage and
            // NavigateToPrevPage, which come through here.
            this.mainWindow.uxSinglePagePanel.ResetZoomToCenter();
        }

        /// <summary>
        /// Shows a page over the temporary group. source must not be null, as TranslatePoint is
        /// called on it. The temporary group panel is first set active and made visible without a
        /// transition, so it lies under the page. While it stays active, GetNavigatablePages and
        /// NavigateToSinglePagePanel keep using the temporary group.
        /// </summary>
        public void NavigateToTempSinglePagePanel(PageViewModel pageViewModel, System.Windows.UIElement source, bool useTransition)
        {
            this.mainWindow.uxTempGroupOverviewPanel.IsActive = true;

            System.Windows.Point p = source.TranslatePoint(new System.Windows.Point(), mainWindow);
            this.mainWindow.uxTempSinglePagePanel.ScaleTrans.CenterX = p.X;
            this.mainWindow.uxTempSinglePagePanel.ScaleTrans.CenterY = p.Y;
            this.mainWindow.uxTempSinglePagePanel.Page = pageViewModel;
            System.Windows.VisualStateManager.GoToElementState(mainWindow.uxTempGroupOverviewPanel, "Visible", false);
            System.Windows.VisualStateManager.GoToElementState(mainWindow.uxTempSinglePagePanel, "Visible", useTransition);
            this.mainWindow.uxTempSinglePagePanel.IsActive = true;

            
            // The close item is hidden here through the default parameter, and all submenus are
            // collapsed.
            SetVisibilityOfQuickAccessMenuItems(overviewVisibility: false, groupedByVisibility: false, groupVisibility: false, tempGroupVisibility: true, pageVisibility: true);
            SetExpandedOfQuickAccessMenuItems(overviewExpanded: false, groupedByExpanded: false, groupExpanded: false,tempGroupExpanded:false, pageExpanded: false);
            
            List<PageViewModel> viewModels = new List<PageViewModel>();
            viewModels.Add(pageViewModel);
            this.mainWindow.UpdateContextMenuEntries(viewModels);

            
            this.mainWindow.uxTempSinglePagePanel.ResetZoomToCenter();
        }

        /// <summary>
        /// Unlike GetNextOrPrevPage, this does not wrap: it reports false at the first page even
        /// though NavigateToPrevPage would jump to the last one. It is also false when no page list
        /// is available or the page is not in it.
        /// </summary>
        public bool CanNavigateToPrevPage(PageViewModel pageViewModel)
        {
            if (pageViewModel == null)
            {
                throw new ArgumentNullException("pageViewModel");
            }

            return this.HasNextOrPrevPage(pageViewModel, -1);
        }

        /// <summary>
        /// Steps back through the list chosen by GetNavigatablePages, wrapping from the first page
        /// to the last. If the current page is not in that list, or there is no list, the user is
        /// sent to the page overview instead. A null pageViewModel is not rejected here, but the
        /// list never contains null, so it leads to that fallback.
        /// </summary>
        public void NavigateToPrevPage(PageViewModel pageViewModel, System.Windows.UIElement source, bool useTransition)
        {
            PageViewModel prevPage = this.GetNextOrPrevPage(pageViewModel, -1);
            if (prevPage != null)
            {
                this.NavigateToSinglePagePanel(prevPage, source, useTransition);
                mainWindow.uxSinglePagePanel.SwipeInRightToCenter();
            }
            else
            {
                Trace.TraceWarning("NavigateToPrevPage: No next page found. This only happens when the current page is not valid. Navigate to overview");
                this.NavigateToPageOverviewPanel(useTransition);
            }
        }

        /// <summary>
        /// Mirror of CanNavigateToPrevPage with direction +1. It returns false at the last page
        /// although NavigateToNextPage wraps to the first.
        /// </summary>
        public bool CanNavigateToNextPage(PageViewModel pageViewModel)
        {
            if (pageViewModel == null)
            {
                throw new ArgumentNullException("pageViewModel");
            }

            return this.HasNextOrPrevPage(pageViewModel, 1);
        }

        /// <summary>
        /// Like NavigateToPrevPage but forward and with an explicit null check. From the last page
        /// it wraps to the first, and a page missing from the current list sends the user to the
        /// page overview.
        /// </summary>
        public void NavigateToNextPage(PageViewModel pageViewModel, System.Windows.UIElement source, bool useTransition)
        {
            if (pageViewModel == null)
            {
                throw new ArgumentNullException("pageViewModel");
            }

            PageViewModel nextPage = this.GetNextOrPrevPage(pageViewModel, 1);
            if (nextPage != null)
            {
                this.NavigateToSinglePagePanel(nextPage, source, useTransition);
                this.mainWindow.uxSinglePagePanel.SwipeInLeftToCenter();
            }
            else
            {
                Trace.TraceWarning("NavigateToPrevPage: No next page found. This only happens when the current page is not valid. Navigate to overview");
                this.NavigateToPageOverviewPanel(useTransition);
            }
        }

        /// <summary>
        /// Opens the filter panel for filterCriteria and records FilteredOverview. Other panels
        /// keep whatever IsActive flag they had, while the visibility handler hides them on screen.
        /// Grouped-by and close become the only navigation items shown, and ungrouping is hidden
        /// while the filter is open.
        /// </summary>
        public void NavigateToFilterPanel(System.Windows.UIElement source, bool useTransition, string filterCriteria)
        {
            System.Windows.Point p = source.TranslatePoint(new System.Windows.Point(), mainWindow);
            this.mainWindow.uxSinglePagePanel.ScaleTrans.CenterX = p.X;
            this.mainWindow.uxSinglePagePanel.ScaleTrans.CenterY = p.Y;

            this.prevPanel = NavigationPanels.FilteredOverview;

            System.Windows.VisualStateManager.GoToElementState(mainWindow.uxFilterPanel, "Visible", useTransition);
            this.mainWindow.uxFilterPanel.IsActive = true;
            var groupedByMenuItem = mainWindow.QuickAccessBarContent.FindItemByName("GroupedByItem");
            if (groupedByMenuItem != null)
            {
                // The label is the localized grouped-by prefix, a space and the criteria; for
                // criteria "color" it ends in " color".
                groupedByMenuItem.Label = Paper.Resources.i18n.Tx.QuickAccessBar_grouped_by + " " + filterCriteria;
            }
            var ungroupMenuItem = mainWindow.QuickAccessBarContent.FindItemByName("UngroupItem");
            if (ungroupMenuItem != null)
            {
                ungroupMenuItem.IsVisible = false;
            }

            SetVisibilityOfQuickAccessMenuItems(overviewVisibility: false, groupedByVisibility: true, groupVisibility: false, tempGroupVisibility: false, pageVisibility: false, exitPresentationVisibility: true);
            SetExpandedOfQuickAccessMenuItems(overviewExpanded: false, groupedByExpanded: false, groupExpanded: false, tempGroupExpanded: false, pageExpanded: false);
            mainWindow.UpdateContextMenuEntries(null);
        }

        /// <summary>
        /// Closes the regular single page view. Any replay in its streaming page is stopped, and
        /// the app menu's replay icon is set back to Play before the panel is hidden and
        /// deactivated.
        /// </summary>
        public void NavigateBackFromSinglePagePanel(bool useTransition)
        {
            if (mainWindow.uxSinglePagePanel != null && mainWindow.uxSinglePagePanel.uxStreamingPage != null)
            {
                mainWindow.uxSinglePagePanel.uxStreamingPage.StopReplay();
            }

            Paper.AppMenu.AppMenuContentManager.Instance.CurrentAppMenu.ReplayMenuItem.Icon = IconSet.Play;

            System.Windows.VisualStateManager.GoToElementState(mainWindow.uxSinglePagePanel, "Hidden", useTransition);
            this.mainWindow.uxSinglePagePanel.IsActive = false;

            // The branches are checked in order. An active filter wins over prevPanel and always
            // returns to the group overview; after that, prevPanel picks the page overview, group
            // overview or temporary group overview. If none matches, for example FilteredOverview
            // with the filter already closed, the page is only hidden and nothing else is shown or
            // activated.
            if (this.mainWindow.uxFilterPanel.IsActive)
            {
                System.Windows.VisualStateManager.GoToElementState(mainWindow.uxGroupOverviewPanel, "Visible", false);
                this.mainWindow.uxGroupOverviewPanel.IsActive = true;
                SetVisibilityOfQuickAccessMenuItems(overviewVisibility: false, groupedByVisibility: true, groupVisibility: true, tempGroupVisibility: false, pageVisibility: false, exitPresentationVisibility: true);
                SetExpandedOfQuickAccessMenuItems(overviewExpanded: false, groupedByExpanded: false, groupExpanded: true, tempGroupExpanded: false, pageExpanded: false);
                // Guards the Pages read for the case where no group view model has been assigned.
                if (this.mainWindow.uxGroupOverviewPanel.ViewModel != null)
                {
                    mainWindow.UpdateContextMenuEntries(new List<PageViewModel>(this.mainWindow.uxGroupOverviewPanel.ViewModel.Pages));
                }
            }
            else if (this.prevPanel == NavigationPanels.PageOverview)
            {
                System.Windows.VisualStateManager.GoToElementState(mainWindow.uxPageOverviewPanel, "Visible", false);
                this.mainWindow.uxPageOverviewPanel.IsActive = true;
                SetVisibilityOfQuickAccessMenuItems(overviewVisibility: true, groupedByVisibility: false, groupVisibility: false, tempGroupVisibility: false, pageVisibility: false, exitPresentationVisibility: false);
                SetExpandedOfQuickAccessMenuItems(overviewExpanded: true, groupedByExpanded: false, groupExpanded: false, tempGroupExpanded: false, pageExpanded: false);
                mainWindow.UpdateContextMenuEntries(null);
            }
            else if (this.prevPanel == NavigationPanels.GroupOverview)
            {
                System.Windows.VisualStateManager.GoToElementState(mainWindow.uxGroupOverviewPanel, "Visible", false);
                this.mainWindow.uxGroupOverviewPanel.IsActive = true;
                SetVisibilityOfQuickAccessMenuItems(overviewVisibility: true, groupedByVisibility: false, groupVisibility: true, tempGroupVisibility: false, pageVisibility: false, exitPresentationVisibility: false);
                SetExpandedOfQuickAccessMenuItems(overviewExpanded: false, groupedByExpanded: false, groupExpanded: true, tempGroupExpanded: false, pageExpanded: false);
                if (this.mainWindow.uxGroupOverviewPanel.ViewModel != null)
                {
                    mainWindow.UpdateContextMenuEntries(new List<PageViewModel>(this.mainWindow.uxGroupOverviewPanel.ViewModel.Pages));
                }
            }
            else if(this.prevPanel == NavigationPanels.TempGroupOverview)
            {
                System.Windows.VisualStateManager.GoToElementState(mainWindow.uxTempGroupOverviewPanel, "Visible", false);
                this.mainWindow.uxTempGroupOverviewPanel.IsActive = true;
                SetVisibilityOfQuickAccessMenuItems(overviewVisibility: true, groupedByVisibility: false, groupVisibility: false, tempGroupVisibility: true, pageVisibility: false, exitPresentationVisibility: false);
                SetExpandedOfQuickAccessMenuItems(overviewExpanded: false, groupedByExpanded: false, groupExpanded: false, tempGroupExpanded: true, pageExpanded: false);
                if (this.mainWindow.uxTempGroupOverviewPanel.ViewModel != null)
                {
                    mainWindow.UpdateContextMenuEntries(new List<PageViewModel>(this.mainWindow.uxTempGroupOverviewPanel.ViewModel.Pages));
                }
            }

            // Zoom is reset on leaving as well, so the panel is centred before its next use.
            this.mainWindow.uxSinglePagePanel.ResetZoomToCenter();
        }

        /// <summary>
        /// Closes a temporary single page. If the temporary group holds exactly one page, that page
        /// is removed and the whole temporary group is closed with clearAll, going wherever
        /// NavigateBackFromTempGroupOverviewPanel leads. For example, a group of one page ends
        /// empty and closed, while a group of three returns to its overview. A count of zero takes
        /// the second path.
        /// </summary>
        public void NavigateBackFromTempSinglePagePanel(bool useTransition)
        {
            if (mainWindow.uxTempSinglePagePanel != null && mainWindow.uxTempSinglePagePanel.uxStreamingPage != null)
            {
                mainWindow.uxTempSinglePagePanel.uxStreamingPage.StopReplay();
            }

            Paper.AppMenu.AppMenuContentManager.Instance.CurrentAppMenu.ReplayMenuItem.Icon = IconSet.Play;

            System.Windows.VisualStateManager.GoToElementState(mainWindow.uxTempSinglePagePanel, "Hidden", useTransition);
            this.mainWindow.uxTempSinglePagePanel.IsActive = false;

            // The count comes from the document's TempGroupViewModel, while the other branch reads
            // the panel's ViewModel.
            if (this.mainWindow.SessionViewModel.DocumentViewModel.TempGroupViewModel.Pages.Count() == 1)
            {
                this.mainWindow.SessionViewModel.DocumentViewModel.TempGroupViewModel.Pages.Clear();
                this.NavigateBackFromTempGroupOverviewPanel(true,true);
            }
            else
            {
                System.Windows.VisualStateManager.GoToElementState(mainWindow.uxTempGroupOverviewPanel, "Visible", false);
                this.mainWindow.uxTempGroupOverviewPanel.IsActive = true;
                mainWindow.UpdateContextMenuEntries(new List<PageViewModel>(this.mainWindow.uxTempGroupOverviewPanel.ViewModel.Pages));
                SetVisibilityOfQuickAccessMenuItems(overviewVisibility: false, groupedByVisibility: false, groupVisibility: true, tempGroupVisibility: false, pageVisibility: true, exitPresentationVisibility: false);
                SetExpandedOfQuickAccessMenuItems(overviewExpanded: false, groupedByExpanded: false, groupExpanded: false, tempGroupExpanded: true, pageExpanded: false);
            }

            this.mainWindow.uxTempSinglePagePanel.ResetZoomToCenter();
        }

        /// <summary>
        /// Closes the group overview, returning to the filter panel when a filter is active and to
        /// the page overview otherwise. prevPanel becomes PageOverview in both cases, so stepping
        /// and back navigation no longer use this group's pages.
        /// </summary>
        public void NavigateBackFromGroupOverviewPanel(bool useTransition)
        {
            System.Windows.VisualStateManager.GoToElementState(mainWindow.uxGroupOverviewPanel, "Hidden", useTransition);
            this.mainWindow.uxGroupOverviewPanel.IsActive = false;

            this.prevPanel = NavigationPanels.PageOverview;

            // With a filter active, only the filter's visual state is set; nothing here cleared
            // its IsActive flag.
            if (this.mainWindow.uxFilterPanel.IsActive)
            {
                System.Windows.VisualStateManager.GoToElementState(mainWindow.uxFilterPanel, "Visible", false);
                SetVisibilityOfQuickAccessMenuItems(overviewVisibility: false, groupedByVisibility: true, groupVisibility: false, tempGroupVisibility: false, pageVisibility: false, exitPresentationVisibility: true);
                SetExpandedOfQuickAccessMenuItems(overviewExpanded: false, groupedByExpanded: false, groupExpanded: false, tempGroupExpanded: false, pageExpanded: false);

            }
            else
            {
                System.Windows.VisualStateManager.GoToElementState(mainWindow.uxPageOverviewPanel, "Visible", false);
                this.mainWindow.uxPageOverviewPanel.IsActive = true;
                SetVisibilityOfQuickAccessMenuItems(overviewVisibility: true, groupedByVisibility: false, groupVisibility: false, tempGroupVisibility: false, pageVisibility: false, exitPresentationVisibility: false);
                SetExpandedOfQuickAccessMenuItems(overviewExpanded: true, groupedByExpanded: false, groupExpanded: false, tempGroupExpanded: false, pageExpanded: false);

            }
            
            mainWindow.UpdateContextMenuEntries(null);
        }

        
        /// <summary>
        /// Closes the temporary group and any temporary single page on it, optionally emptying the
        /// group. Where the user lands is decided in order: an active regular single page is shown
        /// again, then prevPanel chooses the filter panel, page overview or group overview. In the
        /// page and group overview branches, inactive panels are not made visible, so only the bar
        /// and context menu change.
        /// </summary>
        public void NavigateBackFromTempGroupOverviewPanel(bool useTransition, bool clearAll)
        {
            // Clears both the document's temporary group pages and the panel view model's pages; a
            // null panel view model is skipped.
            if (clearAll)
            {
                this.mainWindow.SessionViewModel.DocumentViewModel.TempGroupViewModel.Pages.Clear();
                if (this.mainWindow.uxTempGroupOverviewPanel.ViewModel != null)
                {
                    this.mainWindow.uxTempGroupOverviewPanel.ViewModel.Pages.Clear();
                }
            }
            System.Windows.VisualStateManager.GoToElementState(mainWindow.uxTempGroupOverviewPanel, "Hidden", useTransition);
            this.mainWindow.uxTempGroupOverviewPanel.IsActive = false;

            // The temporary single page is hidden without a transition, so only the group's own
            // exit uses useTransition.
            System.Windows.VisualStateManager.GoToElementState(mainWindow.uxTempSinglePagePanel, "Hidden", false);
            this.mainWindow.uxTempSinglePagePanel.IsActive = false;

            // Opening the temporary group does not deactivate a regular single page, so one open
            // underneath is still active here. This branch shows it again and puts its page in the
            // context menu.
            if (this.mainWindow.uxSinglePagePanel.IsActive)
            {
                System.Windows.VisualStateManager.GoToElementState(mainWindow.uxSinglePagePanel, "Visible", false);

                if (this.mainWindow.uxFilterPanel.IsActive)
                {
                    SetVisibilityOfQuickAccessMenuItems(overviewVisibility: false, groupedByVisibility: true, groupVisibility: true, tempGroupVisibility: false, pageVisibility: true, exitPresentationVisibility: false);
                    SetExpandedOfQuickAccessMenuItems(overviewExpanded: false, groupedByExpanded: false, groupExpanded: false, tempGroupExpanded: false, pageExpanded: true);
                }
                else
                {
                    SetVisibilityOfQuickAccessMenuItems(overviewVisibility: true, groupedByVisibility: false, groupVisibility: true, tempGroupVisibility: false, pageVisibility: true, exitPresentationVisibility: false);
                    SetExpandedOfQuickAccessMenuItems(overviewExpanded: false, groupedByExpanded: false, groupExpanded: false, tempGroupExpanded: false, pageExpanded: true);
                }
                List<PageViewModel> viewModels = new List<PageViewModel>();
                viewModels.Add(this.mainWindow.uxSinglePagePanel.Page);
                this.mainWindow.UpdateContextMenuEntries(viewModels);
            }
            else if (this.prevPanel == NavigationPanels.FilteredOverview)
            {
                if (this.mainWindow.uxFilterPanel.IsActive)
                {
                    System.Windows.VisualStateManager.GoToElementState(mainWindow.uxFilterPanel, "Visible", false);
                }
                // In this branch the page overview is marked active but not made visible; the
                // filter panel is shown only if it is still active.
                this.mainWindow.uxPageOverviewPanel.IsActive = true;
                SetVisibilityOfQuickAccessMenuItems(overviewVisibility: false, groupedByVisibility: true, groupVisibility: false, tempGroupVisibility: false, pageVisibility: false, exitPresentationVisibility: false);
                this.mainWindow.UpdateContextMenuEntries(null);
            }
            else if (this.prevPanel == NavigationPanels.PageOverview)
            {
                if (this.mainWindow.uxPageOverviewPanel.IsActive)
                {
                    System.Windows.VisualStateManager.GoToElementState(mainWindow.uxPageOverviewPanel, "Visible", false);
                }
                if (this.mainWindow.uxFilterPanel.IsActive)
                {
                    SetVisibilityOfQuickAccessMenuItems(overviewVisibility: false, groupedByVisibility: true, groupVisibility: false, tempGroupVisibility: false, pageVisibility: false, exitPresentationVisibility: false);
                }
                else
                {
                    SetVisibilityOfQuickAccessMenuItems(overviewVisibility: true, groupedByVisibility: false, groupVisibility: false, tempGroupVisibility: false, pageVisibility: false, exitPresentationVisibility: false);
                    SetExpandedOfQuickAccessMenuItems(overviewExpanded: true, groupedByExpanded: false, groupExpanded: false, tempGroupExpanded: false, pageExpanded: false);
                }
                this.mainWindow.UpdateContextMenuEntries(null);
            }
            else if (this.prevPanel == NavigationPanels.GroupOverview)
            {
                if (this.mainWindow.uxGroupOverviewPanel.IsActive)
                {
                    System.Windows.VisualStateManager.GoToElementState(mainWindow.uxGroupOverviewPanel, "Visible", false);
                }
                if (this.mainWindow.uxFilterPanel.IsActive)
                {
                    SetVisibilityOfQuickAccessMenuItems(overviewVisibility: false, groupedByVisibility: true, groupVisibility: true, tempGroupVisibility: false, pageVisibility: false, exitPresentationVisibility: false);
                    SetExpandedOfQuickAccessMenuItems(overviewExpanded: false, groupedByExpanded: false, groupExpanded: true, tempGroupExpanded: false, pageExpanded: false);
                }
                else
                {
                    SetVisibilityOfQuickAccessMenuItems(overviewVisibility: true, groupedByVisibility: false, groupVisibility: true, tempGroupVisibility: false, pageVisibility: false, exitPresentationVisibility: false);
                    SetExpandedOfQuickAccessMenuItems(overviewExpanded: false, groupedByExpanded: false, groupExpanded: true, tempGroupExpanded: false, pageExpanded: false);
                }
                this.mainWindow.UpdateContextMenuEntries(new List<PageViewModel>(this.mainWindow.uxGroupOverviewPanel.ViewModel.Pages));
            }
        }

        /// <summary>
        /// Toggles the temporary group from a single entry point. It closes the group without
        /// clearing it when its panel is active, opens it when it holds pages, and does nothing
        /// when it is empty and closed. Because closing here passes clearAll false, reopening shows
        /// the pages kept from before.
        /// </summary>
        public void NavigateToOverviewOrTempGroup()
        {
            if (this.mainWindow.uxTempGroupOverviewPanel.IsActive)
            {
                this.NavigateBackFromTempGroupOverviewPanel(useTransition: true, clearAll: false);
            }
            else if (this.mainWindow.SessionViewModel.DocumentViewModel.TempGroupViewModel.Pages.Count > 0)
            {
                System.Windows.VisualStateManager.GoToElementState(mainWindow.uxTempGroupOverviewPanel, "Visible", true);
                this.mainWindow.uxTempGroupOverviewPanel.IsActive = true;
                SetVisibilityOfQuickAccessMenuItems(overviewVisibility: false, groupedByVisibility: false, groupVisibility: true, tempGroupVisibility: false, pageVisibility: true, exitPresentationVisibility: false);
                SetExpandedOfQuickAccessMenuItems(overviewExpanded: false, groupedByExpanded: false, groupExpanded: false, tempGroupExpanded: false, pageExpanded: false);
                mainWindow.UpdateContextMenuEntries(new List<PageViewModel>(this.mainWindow.uxTempGroupOverviewPanel.ViewModel.Pages));
            }
        }

        /// <summary>
        /// Hides and deactivates the filter panel, shows the overview navigation item and sets the
        /// document's FilterType back to "user". It also restores the ungroup item hidden by
        /// NavigateToFilterPanel. The page overview's visual state is not changed here.
        /// </summary>
        public void NavigateBackFromFilterPanel(System.Windows.UIElement source, bool useTransition)
        {
            System.Windows.VisualStateManager.GoToElementState(mainWindow.uxFilterPanel, "Hidden", useTransition);
            this.mainWindow.uxFilterPanel.IsActive = false;

            SetVisibilityOfQuickAccessMenuItems(overviewVisibility: true, groupedByVisibility: false, groupVisibility: false, tempGroupVisibility: false, pageVisibility: false, exitPresentationVisibility: false);
            this.mainWindow.SessionViewModel.DocumentViewModel.FilterType = "user";
            mainWindow.UpdateContextMenuEntries(null);

            var ungroupMenuItem = mainWindow.QuickAccessBarContent.FindItemByName("UngroupItem");
            if (ungroupMenuItem != null)
            {
                ungroupMenuItem.IsVisible = true;
            }
        }
        /// <summary>
        /// Hides every panel without transitions and clears every IsActive flag, leaving nothing
        /// shown or active. prevPanel and the quick access bar are left as they were, and the
        /// filter type goes back to "user".
        /// </summary>
        public void ResetNavigation()
        {
            DeactivateAllPanels();
            System.Windows.VisualStateManager.GoToElementState(mainWindow.uxPageOverviewPanel, "Hidden", false);
            System.Windows.VisualStateManager.GoToElementState(mainWindow.uxGroupOverviewPanel, "Hidden", false);
            System.Windows.VisualStateManager.GoToElementState(mainWindow.uxTempGroupOverviewPanel, "Hidden", false);
            System.Windows.VisualStateManager.GoToElementState(mainWindow.uxSinglePagePanel, "Hidden", false);
            System.Windows.VisualStateManager.GoToElementState(mainWindow.uxTempSinglePagePanel, "Hidden", false);
            System.Windows.VisualStateManager.GoToElementState(mainWindow.uxFilterPanel, "Hidden", false);

            this.mainWindow.SessionViewModel.DocumentViewModel.FilterType = "user";
            mainWindow.UpdateContextMenuEntries(null);
        }

        /// <summary>
        /// Toggles the page submenu. Expanding it collapses all others; collapsing it leaves every
        /// submenu collapsed.
        /// </summary>
        public void ShowTempPageSubmenu()
        {
            if (!IsExpanded("PageItem"))
            {
                SetExpandedOfQuickAccessMenuItems(overviewExpanded: false, groupedByExpanded: false, groupExpanded: false,tempGroupExpanded:false,pageExpanded:true );
            }
            else
            {
                SetExpandedOfQuickAccessMenuItems(overviewExpanded: false, groupedByExpanded: false, groupExpanded: false, tempGroupExpanded: false, pageExpanded: false);
            }
        }

        /// <summary>
        /// Acts only while a filter is active. From a single page it walks back twice in one call:
        /// NavigateBackFromSinglePagePanel shows and activates the group overview because the
        /// filter is active, and the next check then closes that group and returns to the filter
        /// panel. From a group overview it makes one step. Only when neither was active, with the
        /// filter panel already showing, does it toggle the grouped-by submenu.
        /// </summary>
        public void ToggleGroupedBySubmenu()
        {
            if (this.mainWindow.uxFilterPanel.IsActive)
            {
                bool wasExpanded = false;
                var groupedByMenuItem = mainWindow.QuickAccessBarContent.FindItemByName("GroupedByItem");
                // The expanded state is read before any navigation, since the back methods reset
                // expansion on the bar. The grouped-by item has to exist, as IsExpanded is read
                // without a null check.
                bool wasIconExpaned = groupedByMenuItem.IsExpanded;
                if (!mainWindow.uxSinglePagePanel.IsActive && !mainWindow.uxGroupOverviewPanel.IsActive)
                {
                    // wasExpanded is true only when neither the single page nor the group overview
                    // is active.
                    wasExpanded = true;
                }
                if (this.mainWindow.uxSinglePagePanel.IsActive)
                {
                    NavigateBackFromSinglePagePanel(true);
                }
                if (mainWindow.uxGroupOverviewPanel.IsActive)
                {
                    NavigateBackFromGroupOverviewPanel(true);
                    
                }
                if (wasExpanded)
                {
                    groupedByMenuItem.IsExpanded = !wasIconExpaned;
                }
            }
        }

        /// <summary>
        /// Returns the page direction steps away from pageViewModel in the current list, wrapping
        /// at both ends. It returns null when there is no list or the page is not in it; an empty
        /// list also gives null, since IndexOf returns -1. Callers pass 1 or -1, and any overshoot
        /// goes to the first or last page rather than wrapping by the remainder.
        /// </summary>
        private PageViewModel GetNextOrPrevPage(PageViewModel pageViewModel, int direction)
        {
            PageViewModel nextPage = null;
            List<PageViewModel> pages = this.GetNavigatablePages();
            if (pages == null)
            {
                return null;
            }

            int indexOfCurrentPage = pages.IndexOf(pageViewModel);
            if (indexOfCurrentPage == -1)
            {
                return null;
            }

            // Wrap example: with four pages and the current one at index 3, +1 gives 4 >= 4 and
            // returns pages[0]. At index 0, -1 gives -1 and returns pages[3].
            if (indexOfCurrentPage + direction >= pages.Count)
            {
                nextPage = pages[0];
            }
            else if (indexOfCurrentPage + direction < 0)
            {
                nextPage = pages[pages.Count() - 1];
            }
            else
            {
                nextPage = pages[indexOfCurrentPage + direction];
            }

            return nextPage;
        }

        /// <summary>
        /// Same lookup as GetNextOrPrevPage but without wrapping: true only when index plus
        /// direction falls inside the list. With four pages, index 3 and +1 give 4, so the result
        /// is false.
        /// </summary>
        private bool HasNextOrPrevPage(PageViewModel pageViewModel, int direction)
        {
            List<PageViewModel> pages = this.GetNavigatablePages();
            if (pages == null)
            {
                return false;
            }

            int indexOfCurrentPage = pages.IndexOf(pageViewModel);
            if (indexOfCurrentPage == -1)
            {
                return false;
            }

            if (indexOfCurrentPage + direction >= pages.Count)
            {
                return false;
            }

            if (indexOfCurrentPage + direction < 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Decides which pages next and previous step through. An active temporary group with a
        /// view model takes precedence. Otherwise prevPanel picks the document's items, the open
        /// group's pages, the temporary group's pages or the filter panel's FilteredItems. Returns
        /// null when that source is missing.
        /// </summary>
        private List<PageViewModel> GetNavigatablePages()
        {
            IEnumerable<ItemViewModel> items = null;
            if (this.mainWindow.uxTempGroupOverviewPanel.IsActive && this.mainWindow.uxTempGroupOverviewPanel.ViewModel != null)
            {
                items = this.mainWindow.uxTempGroupOverviewPanel.ViewModel.Pages;
            }
            else
            {
                switch (this.prevPanel)
                {
                    case NavigationPanels.PageOverview:
                        items = this.mainWindow.SessionViewModel.DocumentViewModel.Items;
                        break;
                    case NavigationPanels.GroupOverview:
                        if (this.mainWindow.uxGroupOverviewPanel.ViewModel != null)
                        {
                            items = this.mainWindow.uxGroupOverviewPanel.ViewModel.Pages;
                        }
                        break;
                    case NavigationPanels.TempGroupOverview:
                        if (this.mainWindow.uxTempGroupOverviewPanel.ViewModel != null)
                        {
                            items = this.mainWindow.uxTempGroupOverviewPanel.ViewModel.Pages;
                        }
                        break;
                    case NavigationPanels.FilteredOverview:
                        if (this.mainWindow.uxFilterPanel != null)
                        {
                            items = this.mainWindow.uxFilterPanel.FilteredItems;
                        }
                        break;
                }
            }

            if (items == null)
            {
                return null;
            }


            // Items that are not PageViewModel instances are dropped, so the result can be shorter
            // than the source, and indices refer to this new list. A fresh list is built on every
            // call.
            return items.Where(item => item is PageViewModel)
                .Select(item => (PageViewModel)item).ToList();
        }
        
        
        /// <summary>
        /// Sets IsVisible on each named quick access bar item, skipping any item that is not found.
        /// exitPresentationVisibility defaults to false, so callers that omit it hide CloseItem.
        /// </summary>
        private void SetVisibilityOfQuickAccessMenuItems(bool overviewVisibility, bool groupedByVisibility, bool groupVisibility, bool tempGroupVisibility, bool pageVisibility, bool exitPresentationVisibility=false)
        {
            var overviewMenuItem = mainWindow.QuickAccessBarContent.FindItemByName("OverviewItem");
            if (overviewMenuItem != null)
            {
                overviewMenuItem.IsVisible = overviewVisibility;
            }
            // HomeItem always takes the opposite of the overview flag, so with both items present
            // exactly one is visible.
            overviewMenuItem = mainWindow.QuickAccessBarContent.FindItemByName("HomeItem");
            if (overviewMenuItem != null)
            {
                overviewMenuItem.IsVisible = !overviewVisibility;
            }

            var groupedByMenuItem = mainWindow.QuickAccessBarContent.FindItemByName("GroupedByItem");
            if (groupedByMenuItem != null)
            {
                groupedByMenuItem.IsVisible = groupedByVisibility;
            }

            var groupMenuItem = mainWindow.QuickAccessBarContent.FindItemByName("GroupItem");
            if (groupMenuItem != null)
            {
                groupMenuItem.IsVisible = groupVisibility;
            }

            var tempGroupMenuItem = mainWindow.QuickAccessBarContent.FindItemByName("TempGroupItem");
            if (tempGroupMenuItem != null)
            {
                tempGroupMenuItem.IsVisible = tempGroupVisibility;
            }

            var pageMenuItem = mainWindow.QuickAccessBarContent.FindItemByName("PageItem");
            if (pageMenuItem != null)
            {
                pageMenuItem.IsVisible = pageVisibility;
            }

            var closeMenuItem = mainWindow.QuickAccessBarContent.FindItemByName("CloseItem");
            if (closeMenuItem != null)
            {
                closeMenuItem.IsVisible = exitPresentationVisibility;
            }
        }

        /// <summary>
        /// Sets IsExpanded on the five submenu items, skipping any that are missing. HomeItem and
        /// CloseItem are not touched.
        /// </summary>
        private void SetExpandedOfQuickAccessMenuItems(bool overviewExpanded, bool groupedByExpanded, bool groupExpanded,bool tempGroupExpanded, bool pageExpanded)
        {
            var overviewMenuItem = mainWindow.QuickAccessBarContent.FindItemByName("OverviewItem");
            if (overviewMenuItem != null)
            {
                overviewMenuItem.IsExpanded = overviewExpanded;
            }

            var groupedByMenuItem = mainWindow.QuickAccessBarContent.FindItemByName("GroupedByItem");
            if (groupedByMenuItem != null)
            {
                groupedByMenuItem.IsExpanded = groupedByExpanded;
            }

            var groupMenuItem = mainWindow.QuickAccessBarContent.FindItemByName("GroupItem");
            if (groupMenuItem != null)
            {
                groupMenuItem.IsExpanded = groupExpanded;
            }
            var tempGroupMenuItem = mainWindow.QuickAccessBarContent.FindItemByName("TempGroupItem");
            if (tempGroupMenuItem != null)
            {
                tempGroupMenuItem.IsExpanded = tempGroupExpanded;
            }

            var pageMenuItem = mainWindow.QuickAccessBarContent.FindItemByName("PageItem");
            if (pageMenuItem != null)
            {
                pageMenuItem.IsExpanded = pageExpanded;
            }
        }

        /// <summary>
        /// Reports false when the item does not exist.
        /// </summary>
        private bool IsExpanded(string menuName)
        {
            var menuItem = mainWindow.QuickAccessBarContent.FindItemByName(menuName);
            return menuItem != null && menuItem.IsExpanded;
        }

        /// <summary>
        /// The label is the localized group prefix, a space and the given label; a missing item is
        /// skipped.
        /// </summary>
        private void SetGroupLabelToQuickAccessMenuItem(string label)
        {
            var groupMenuItem = mainWindow.QuickAccessBarContent.FindItemByName("GroupItem");
            if (groupMenuItem != null)
            {
                groupMenuItem.Label = Tx.QuickAccessBar_Group + " " + label;
            }
        }

        /// <summary>
        /// Puts every panel other than exceptThisOne into "Hidden" without a transition, leaving
        /// IsActive flags alone. It returns early when the sender is not visible, and it skips
        /// panels already in "Hidden" so no redundant state change is started. Each call is written
        /// to trace output with the sender and the time.
        /// </summary>
        private void HideAllOtherPanels(IItemPanel exceptThisOne)
        {
            if (!exceptThisOne.IsVisible) return;

            Trace.WriteLine("Hide except: " + exceptThisOne + " " + System.DateTime.Now.ToString("HH:mm:ss.ffff"));
            if (this.mainWindow.uxPageOverviewPanel != exceptThisOne && this.mainWindow.uxPageOverviewPanel.VisibilityState.CurrentState.Name != "Hidden")
            {
                System.Windows.VisualStateManager.GoToElementState(mainWindow.uxPageOverviewPanel, "Hidden", false);
            }

            if (this.mainWindow.uxGroupOverviewPanel != exceptThisOne && this.mainWindow.uxGroupOverviewPanel.VisibilityState.CurrentState.Name != "Hidden")
            {
                System.Windows.VisualStateManager.GoToElementState(mainWindow.uxGroupOverviewPanel, "Hidden", false);
            }

            if (this.mainWindow.uxTempGroupOverviewPanel != exceptThisOne && this.mainWindow.uxTempGroupOverviewPanel.VisibilityState.CurrentState.Name != "Hidden")
            {
                System.Windows.VisualStateManager.GoToElementState(mainWindow.uxTempGroupOverviewPanel, "Hidden", false);
            }

            if (this.mainWindow.uxSinglePagePanel != exceptThisOne && this.mainWindow.uxSinglePagePanel.VisibilityState.CurrentState.Name != "Hidden")
            {
                System.Windows.VisualStateManager.GoToElementState(mainWindow.uxSinglePagePanel, "Hidden", false);
            }

            if (this.mainWindow.uxTempSinglePagePanel != exceptThisOne && this.mainWindow.uxTempSinglePagePanel.VisibilityState.CurrentState.Name != "Hidden")
            {
                System.Windows.VisualStateManager.GoToElementState(mainWindow.uxTempSinglePagePanel, "Hidden", false);
            }

            if (this.mainWindow.uxFilterPanel != exceptThisOne && this.mainWindow.uxFilterPanel.VisibilityState.CurrentState.Name != "Hidden")
            {
                System.Windows.VisualStateManager.GoToElementState(mainWindow.uxFilterPanel, "Hidden", false);
            }
        }

        /// <summary>
        /// Clears IsActive on all six panels without touching visual states.
        /// NavigateToPageOverviewPanel then activates the one it shows, while ResetNavigation
        /// leaves all inactive.
        /// </summary>
        private void DeactivateAllPanels()
        {
            this.mainWindow.uxPageOverviewPanel.IsActive = false;
            this.mainWindow.uxGroupOverviewPanel.IsActive = false;
            this.mainWindow.uxTempGroupOverviewPanel.IsActive = false;
            this.mainWindow.uxSinglePagePanel.IsActive = false;
            this.mainWindow.uxTempSinglePagePanel.IsActive = false;
            this.mainWindow.uxFilterPanel.IsActive = false;
        }
    }
}
