/*
 * Fills the main window's quick access bar and answers its commands. A lazily created singleton
 * keeps the PaperAppMenuContent built for the main window. InitializeQuickAccessMenu clears the
 * bar's file and scope options and adds the file actions, the named navigation items and the page
 * submenu. Navigation items send a parameter string that OnNavigate or OnFilter switch on. The
 * page actions work on whichever single-page panel is active, and their enabled state is only
 * re-queried when UpdatePageCommands is called. Item names such as "GroupedByItem" are the keys by
 * which items are found again after the bar is built.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using InputFramework.MultiUserControls.Controls;
using InputFramework.MultiUserControls.Controls.AppMenu;
using InputFramework.MultiUserControls.Utilities;
using Paper.Resources.i18n;
using Paper.View;
using CommonTx = InputFramework.MultiUserControls.Resources.i18n.CommonTx;

namespace Paper.AppMenu
{
    /// <summary>
    /// Builds Paper's quick access bar: the named items NavigationHelper shows, hides, expands and
    /// labels (OverviewItem, HomeItem, GroupedByItem, GroupItem, TempGroupItem, PageItem, CloseItem)
    /// and the page actions (replay, flash ink, temporary group, waste bin).
    /// </summary>
    public class AppMenuContentManager
    {
        private static AppMenuContentManager _instance;

        private AppMenuContentManager()
        {
        }

        public static AppMenuContentManager Instance
        {
            // Created on first access and kept for the life of the process.
            get { return _instance ?? (_instance = new AppMenuContentManager()); }
        }

        public PaperAppMenuContent CurrentAppMenu { get; private set; }

        public void CreateAppMenu(MainWindow window)
        {
            // Each call builds a new content object for the given window and drops the previous
            // one, so CurrentAppMenu belongs to the last window passed.
            CurrentAppMenu = new PaperAppMenuContent(window);
            CurrentAppMenu.InitializeQuickAccessMenu();
        }

        public class PaperAppMenuContent
        {
            private readonly MainWindow _mainWindow;

            /// <summary>
            /// Held as fields, unlike the navigation commands, so UpdatePageCommands can raise
            /// CanExecuteChanged on them.
            /// </summary>
            private DelegateCommand _replay;
            private DelegateCommand _flashInk;
            private DelegateCommand _addToTempGroup;
            private DelegateCommand _moveToWasteBin;

            public PaperAppMenuContent(MainWindow window)
            {
                _mainWindow = window;
            }

            /// <summary>
            /// The replay entry of the page submenu; its icon shows Play, or Cancel while a replay runs.
            /// </summary>
            public QuickAccessBarMenuItem ReplayMenuItem { get; private set; }

            public QuickAccessBarViewModel QuickAccessBarContent => _mainWindow.QuickAccessBarContent;

            public void InitializeQuickAccessMenu()
            {
                // Cleared first so rebuilding the menu replaces the items instead of adding a
                // second set.
                QuickAccessBarContent.FileOptions.Clear();
                QuickAccessBarContent.ScopeOptions.Clear();

                // Both commands get the item's parameter string, the last constructor argument
                // such as "pen" or "Home", as CommandParameterObject.Parameter.
                var navigate = new DelegateCommand(OnNavigate);
                var filter = new DelegateCommand(OnFilter);
                // The ?. gives null when no single-page panel is active, and == true turns that
                // null into false, so the command is disabled then.
                _replay = new DelegateCommand(p => OnReplay(), p => GetActiveSinglePagePanel()?.CanReplay() == true);
                _flashInk = new DelegateCommand(p => GetActiveSinglePagePanel()?.uxStreamingPage.FlashInk(), p => GetActiveSinglePagePanel()?.Page != null);
                // Unlike the other page actions, this checks only the regular single-page panel,
                // so the temporary panel can't add its page to the temporary group.
                _addToTempGroup = new DelegateCommand(p => OnAddToTempGroup(), p => _mainWindow.uxSinglePagePanel.IsActive && _mainWindow.uxSinglePagePanel.Page != null);
                _moveToWasteBin = new DelegateCommand(p => OnMoveToWasteBin(), p => GetActiveSinglePagePanel()?.Page != null);

                // Built before the bar so the same instance sits in the page submenu and OnReplay
                // can change its icon there.
                ReplayMenuItem = new QuickAccessBarMenuItem(IconSet.Play, Tx.QuickAccessBar_Replay, null, _replay);

                // The document: save, open and (EnableOneNoteExport) the pages to OneNote.
                QuickAccessBarContent
                    .AddFileOptions(new QuickAccessBarMenuItem(IconSet.Save, CommonTx.Menu_Save_as, null, new DelegateCommand(p => _mainWindow.SaveDocumentAs())))
                    .AddFileOptions(new QuickAccessBarMenuItem(IconSet.FolderOpen, CommonTx.Menu_Open, null, new DelegateCommand(p => _mainWindow.OpenDocument())));
                // The OneNote entry is added only if the setting is on when the bar is built. A
                // later change takes effect at the next InitializeQuickAccessMenu.
                if (Properties.Settings.Default.EnableOneNoteExport)
                {
                    QuickAccessBarContent.AddFileOptions(new QuickAccessBarMenuItem(IconSet.Export, "OneNote", null, new DelegateCommand(p => _mainWindow.ExportToOneNote())));
                }

                // OverviewItem and PageItem have no command and only open their Childs. Every
                // scope item except OverviewItem starts hidden and is shown by name later. The
                // Overview children navigate, while the GroupedBy children only re-group, though
                // both send "pen", "time" or "type".
                QuickAccessBarContent
                    .AddScopeOptions(new QuickAccessBarMenuItem(IconSet.HomeOverview, Tx.QuickAccessBar_Home, null, navigate, "Home")
                    {
                        Name = "HomeItem",
                        IsVisible = false
                    })
                    .AddScopeOptions(new QuickAccessBarMenuItem(IconSet.HomeOverview, Tx.QuickAccessBar_Overview, null)
                    {
                        Name = "OverviewItem",
                        Childs =
                        {
                            new QuickAccessBarMenuItem(IconSet.Pen, Tx.QuickAccessBar_Group_by_pen, null, navigate, "pen"),
                            new QuickAccessBarMenuItem(IconSet.Clock, Tx.QuickAccessBar_Group_by_time, null, navigate, "time"),
                            new QuickAccessBarMenuItem(IconSet.PagesSingle, Tx.QuickAccessBar_Group_by_paper_type, null, navigate, "type"),
                            new QuickAccessBarMenuItem(IconSet.Group, Tx.QuickAccessBar_Arrange_pages, null, navigate, "Arrange"),
                        }
                    })
                    .AddScopeOptions(new QuickAccessBarMenuItem(IconSet.Group, Tx.QuickAccessBar_grouped_by, null, navigate, "GroupedBy")
                    {
                        Name = "GroupedByItem",
                        IsVisible = false,
                        Childs =
                        {
                            new QuickAccessBarMenuItem(IconSet.Pen, Tx.QuickAccessBar_Group_by_pen, null, filter, "pen"),
                            new QuickAccessBarMenuItem(IconSet.Clock, Tx.QuickAccessBar_Group_by_time, null, filter, "time"),
                            new QuickAccessBarMenuItem(IconSet.PagesSingle, Tx.QuickAccessBar_Group_by_paper_type, null, filter, "type"),
                        }
                    })
                    .AddScopeOptions(new QuickAccessBarMenuItem(IconSet.Group, Tx.QuickAccessBar_Group, null, navigate, "Group")
                    {
                        Name = "GroupItem",
                        IsVisible = false
                    })
                    .AddScopeOptions(new QuickAccessBarMenuItem(IconSet.Group, Tx.QuickAccessBar_Temporary_group, null, navigate, "TempGroup")
                    {
                        Name = "TempGroupItem",
                        IsVisible = false
                    })
                    .AddScopeOptions(new QuickAccessBarMenuItem(IconSet.PagesSingle, Tx.QuickAccessBar_Page, null)
                    {
                        Name = "PageItem",
                        IsVisible = false,
                        Childs =
                        {
                            new QuickAccessBarMenuItem(IconSet.ArrowLeft, null, null, navigate, "Prev"),
                            new QuickAccessBarMenuItem(IconSet.ArrowRight, null, null, navigate, "Next"),
                            ReplayMenuItem,
                            new QuickAccessBarMenuItem(IconSet.Pen, Tx.QuickAccessBar_Flash_ink, null, _flashInk),
                            new QuickAccessBarMenuItem(IconSet.Group, Tx.QuickAccessBar_Temporary_group, null, _addToTempGroup),
                            new QuickAccessBarMenuItem(IconSet.Delete, Tx.QuickAccessBar_Move_to_waste_bin, null, _moveToWasteBin),
                        }
                    })
                    .AddScopeOptions(new QuickAccessBarMenuItem(IconSet.Cancel, Tx.QuickAccessBar_Close, null, navigate, "Close")
                    {
                        Name = "CloseItem",
                        IsVisible = false
                    });
            }

            /// <summary>
            /// The page actions follow the pages on screen (MainWindow.UpdateContextMenuEntries).
            /// </summary>
            public void UpdatePageCommands()
            {
                // Raising the event makes the bar query CanExecute again for each page action, so
                // their enabled state follows the panel and page now shown.
                _replay.RaiseCanExecuteChanged();
                _flashInk.RaiseCanExecuteChanged();
                _addToTempGroup.RaiseCanExecuteChanged();
                _moveToWasteBin.RaiseCanExecuteChanged();
            }

            private SinglePagePanel GetActiveSinglePagePanel()
            {
                // The temporary panel is checked first, so if both panels report active, the
                // temporary one is used.
                if (_mainWindow.uxTempSinglePagePanel.IsActive)
                {
                    return _mainWindow.uxTempSinglePagePanel;
                }

                if (_mainWindow.uxSinglePagePanel.IsActive)
                {
                    return _mainWindow.uxSinglePagePanel;
                }

                return null;
            }

            private void OnReplay()
            {
                var panel = GetActiveSinglePagePanel();
                if (panel == null)
                {
                    return;
                }

                // Replay toggles: a running replay stops (its end sets the icon back to Play).
                bool wasReplaying = panel.IsReplaying;
                panel.Replay();
                // The icon changes to Cancel only when this call started a replay. When the call
                // stopped a replay, or the replay did not start, the icon is left as it is.
                if (!wasReplaying && panel.IsReplaying)
                {
                    ReplayMenuItem.Icon = IconSet.Cancel;
                }
            }

            /// <summary>
            /// The open page goes to the document's waste bin (shown with the filter panel, from
            /// which it is dragged back) and the view returns to where the page was opened from.
            /// </summary>
            private void OnMoveToWasteBin()
            {
                var panel = GetActiveSinglePagePanel();
                // The page is read before navigating back, so the page moved is the one that was
                // open. The command is enabled only while an active panel has a page, so panel is
                // not null here.
                var page = panel.Page;
                if (panel.IsTemporary)
                {
                    _mainWindow.NavigationHelper.NavigateBackFromTempSinglePagePanel(true);
                }
                else
                {
                    _mainWindow.NavigationHelper.NavigateBackFromSinglePagePanel(true);
                }

                _mainWindow.SessionViewModel.DocumentViewModel.MoveToWasteBin(page);

                // The document's groups drop the page themselves; the filter panel's groups are its own.
                _mainWindow.uxGroupOverviewPanel.ViewModel?.Pages.Remove(page);
                // The ?. skips a panel that has no view model or no filtered items.
                _mainWindow.uxFilterPanel.FilteredItems?.Remove(page);
            }

            private void OnAddToTempGroup()
            {
                // Reads the regular single-page panel directly; the command's CanExecute requires
                // that it is active and has a page.
                var page = _mainWindow.uxSinglePagePanel.Page;
                var tempGroup = _mainWindow.SessionViewModel.DocumentViewModel.TempGroupViewModel;
                // The Contains check keeps a page from being added twice when the action is
                // repeated.
                if (!tempGroup.Pages.Contains(page))
                {
                    tempGroup.Pages.Add(page);
                }

                // After adding, the view moves to the temporary group's overview, starting from
                // the single-page panel.
                _mainWindow.NavigationHelper.NavigateToTempGroupOverviewPanel(tempGroup, _mainWindow.uxSinglePagePanel, true);
            }

            private void OnFilter(CommandParameterObject parameter)
            {
                // Only the grouping changes here; unlike the "pen", "time" and "type" cases of
                // OnNavigate, no panel is navigated to. For "time" the label becomes the
                // grouped-by text, a space and the group-by-time text, and the submenu collapses.
                _mainWindow.SessionViewModel.DocumentViewModel.FilterType = parameter.Parameter;
                var groupedBy = QuickAccessBarContent.FindItemByName("GroupedByItem");
                if (groupedBy != null)
                {
                    groupedBy.Label = Tx.QuickAccessBar_grouped_by + " " + FilterLabel(parameter.Parameter);
                    groupedBy.IsExpanded = false;
                }
            }

            private void OnNavigate(CommandParameterObject parameter)
            {
                var navigation = _mainWindow.NavigationHelper;
                UIElement source = _mainWindow.uxApplicationGrid;
                // Each case matches a parameter string set on an item in
                // InitializeQuickAccessMenu. Any other value matches no case and does nothing.
                switch (parameter.Parameter)
                {
                    case "pen":
                    case "time":
                    case "type":
                        _mainWindow.SessionViewModel.DocumentViewModel.FilterType = parameter.Parameter;
                        navigation.NavigateToFilterPanel(source, true, FilterLabel(parameter.Parameter));
                        break;
                    case "Arrange":
                        _mainWindow.uxPageOverviewPanel.RearrangePages();
                        break;
                    case "Home":
                        // Home first leaves the temporary group and filter panels if they are
                        // active, then resets navigation before showing the page overview.
                        if (_mainWindow.uxTempGroupOverviewPanel.IsActive)
                        {
                            navigation.NavigateBackFromTempGroupOverviewPanel(false, false);
                        }

                        if (_mainWindow.uxFilterPanel.IsActive)
                        {
                            navigation.NavigateBackFromFilterPanel(source, false);
                        }

                        navigation.ResetNavigation();
                        navigation.NavigateToPageOverviewPanel(true);
                        break;
                    case "GroupedBy":
                        navigation.ToggleGroupedBySubmenu();
                        break;
                    case "Group":
                        // Goes back one level from whichever of the two panels is active. With
                        // neither active, nothing happens.
                        if (_mainWindow.uxSinglePagePanel.IsActive)
                        {
                            navigation.NavigateBackFromSinglePagePanel(true);
                        }
                        else if (_mainWindow.uxGroupOverviewPanel.IsActive)
                        {
                            navigation.NavigateBackFromGroupOverviewPanel(true);
                        }
                        break;
                    case "TempGroup":
                        navigation.NavigateToTempGroupOverviewPanel(_mainWindow.SessionViewModel.DocumentViewModel.TempGroupViewModel, source, true, true);
                        break;
                    case "Prev":
                    case "Next":
                        var panel = GetActiveSinglePagePanel();
                        // Prev and Next act only on an active panel showing a page, and pass that
                        // page as the starting point.
                        if (panel != null && panel.Page != null)
                        {
                            if (parameter.Parameter == "Prev")
                            {
                                navigation.NavigateToPrevPage(panel.Page, panel, true);
                            }
                            else
                            {
                                navigation.NavigateToNextPage(panel.Page, panel, true);
                            }
                        }
                        break;
                    case "Close":
                        // Close handles only the temporary group and filter panels. The filter
                        // case also resets navigation and returns to the page overview.
                        if (_mainWindow.uxTempGroupOverviewPanel.IsActive)
                        {
                            navigation.NavigateBackFromTempGroupOverviewPanel(true, true);
                        }
                        else if (_mainWindow.uxFilterPanel.IsActive)
                        {
                            navigation.ResetNavigation();
                            navigation.NavigateBackFromFilterPanel(source, true);
                            navigation.NavigateToPageOverviewPanel(true);
                        }
                        break;
                }
            }

            private static string FilterLabel(string filterType)
            {
                // Any value other than "pen" or "time", including "type" and unknown strings,
                // gives the paper-type label.
                switch (filterType)
                {
                    case "pen":
                        return Tx.QuickAccessBar_Group_by_pen;
                    case "time":
                        return Tx.QuickAccessBar_Group_by_time;
                    default:
                        return Tx.QuickAccessBar_Group_by_paper_type;
                }
            }
        }
    }
}
