/*
 * Builds and maintains the main window's application menu and quick access bar, with a wall
 * variant and a desktop variant. AppMenuContentManager is a lazily created singleton.
 * CreateAppMenu picks WallAppMenuContent for wall windows and DesktopAppMenuContent otherwise,
 * then fills the quick access bar before the menu. Both variants share AppMenuContentBase, which
 * builds reusable pages, routes FileSelected events to ViewModelManager commands, and shows or
 * hides local-only and remote-only items as the session's IsRemote flag changes. After a file
 * action completes, a deferred PendingCommand can run, such as Close or New.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using AppMenuImportPage;
using Authentication;
using CatalogPlugins;
using InputFramework.MultiUserControls.Controls;
using InputFramework.MultiUserControls.Controls.AppMenu;
using InputFramework.MultiUserControls.Controls.AppMenu.AppMenuDefaultPages;
using static InputFramework.MultiUserControls.Controls.AppMenu.AppMenuViewModel;
using InputFramework.MultiUserControls.Controls.Common;
using InputFramework.MultiUserControls.Controls.SlidingPanel;
using InputFramework.MultiUserControls.Converter;
using InputFramework.MultiUserControls.Dialogs;
using InputFramework.MultiUserControls.Files;
using InputFramework.MultiUserControls.Resources;
using InputFramework.MultiUserControls.Resources.i18n;
using InputFramework.MultiUserControls.Utilities;
using InputFramework.MultiUserControls.ViewModel;
using InputFramework.WPFDevices;
using Pinboard.DataModel;
using Pinboard.Export;
using Pinboard.Import;
using Pinboard.Undo;
using RemoteCollaboration;
using RemoteCollaboration.ViewModel;
using CredentialStorage;
using Telemetry;
using InputContext = InputFramework.WPFDevices.UserContext;

namespace Pinboard.AppMenu
{
    /// <summary>
    /// Owns the single current menu content object and the background template lists shared by
    /// every template picker page.
    /// </summary>
    public class AppMenuContentManager
    {
        #region -- singleton stuff --
        /// <summary>
        /// Backing field for Instance, filled on first access.
        /// </summary>
        private static AppMenuContentManager _instance;
        /// <summary>
        /// Plugin manager read by GetImportContent, which builds one catalog search view model per
        /// plugin.
        /// </summary>
        internal CatalogPluginManager CatalogBrowser = Singleton<CatalogPluginManager>.Instance;
        /// <summary>
        /// Private, so Instance is the only way to obtain the manager.
        /// </summary>
        private AppMenuContentManager() { }
        public static AppMenuContentManager Instance
        {
            get
            {
                // On the first call the assignment inside the parentheses stores the new object
                // and also yields it as the result; later calls return the stored object.
                return _instance ?? (_instance = new AppMenuContentManager());
            }
        }

        #endregion -- singleton stuff --
       
        /// <summary>
        /// Null until the first CreateAppMenu call, and replaced by each later call.
        /// </summary>
        public AppMenuContentBase CurrentAppMenu { get; set; }
        
        /// <summary>
        /// Fills the quick access bar before the menu, and the order matters. The wall variant
        /// copies the bar's file and scope options into the menu at the end of InitializeAppMenu.
        /// Both InitializeAppMenu versions also call OnSessionIsRemoteChanged, which uses the
        /// quick-save, remote-status and follow-me items created by InitializeQuickAccessMenu.
        /// </summary>
        public void CreateAppMenu(MainWindow window)
        {
            // A null window takes the desktop branch, and the base constructor then reads
            // window.OptionsViewModel from it.
            if (window != null && window.IsWallWindow)
            {
                CurrentAppMenu = new WallAppMenuContent(window);
            }
            else
            {
                CurrentAppMenu = new DesktopAppMenuContent(window);
            }

            CurrentAppMenu.InitializeQuickAccessMenu();
            CurrentAppMenu.InitializeAppMenu();
        }

        /// <summary>
        /// Folder searched for custom background templates, under the machine-wide common documents
        /// folder and joined with backslashes. The field is not readonly, so other code can
        /// reassign it.
        /// </summary>
        public static string TemplatePath = Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments) + "\\galrotix\\pinboard\\Backgrounds";
        /// <summary>
        /// Built-in background templates, read once from the application resources under
        /// resources/backgrounds/ when the class is first initialized. Every New and workspace
        /// template picker reuses this same list.
        /// </summary>
        public static readonly List<TemplateTuple> StandardTemplatesList = TemplateTuple.ReadFromApplicationResources("resources/backgrounds/");

        /// <summary>
        /// Shared behaviour of both variants. Subclasses assign _saveAs, _saveCopy, Import and
        /// WorkspaceInfo while building the menu; the base methods that use these fields do nothing
        /// until they are set.
        /// </summary>
        public abstract class AppMenuContentBase
        {
            #region local variables

            /// <summary>
            /// Taken from Application.Current.MainWindow in the constructor, not from the
            /// constructor argument.
            /// </summary>
            protected readonly MainWindow MainWindow;
            /// <summary>
            /// Source of every command, session and status value the menu binds to or executes.
            /// </summary>
            protected ViewModelManager _viewModelManager = ViewModelManager.Instance;
            /// <summary>
            /// _saveCopy and _saveAs are assigned in the subclasses' InitializeAppMenu.
            /// OnSessionIsRemoteChanged checks _saveAs, so it has no effect before they exist.
            /// </summary>
            protected AppMenuItem _saveCopy;
            protected AppMenuItem _saveAs;

            /// <summary>
            /// Created in the constructor from the credential storage factory singleton.
            /// </summary>
            private IUserCredentialStorage _credentialStorage;

            /// <summary>
            /// Created in InitializeQuickAccessMenu. OnSessionIsRemoteChanged shows it only for
            /// remote sessions.
            /// </summary>
            private QuickAccessBarToggleItem _followMeToggle;

            /// <summary>
            /// _quickSave and _remoteStatus are created in InitializeQuickAccessMenu and get
            /// opposite visibility from OnSessionIsRemoteChanged.
            /// </summary>
            private QuickAccessBarMenuItem _quickSave;
            private QuickAccessBarMenuItem _remoteStatus;
            

            #endregion local variables

            #region constructor
            /// <summary>
            /// Moves the PropertyChanged subscription from the old session to the new one each time
            /// the session is replaced. Without the unsubscribe, an old session would keep calling
            /// OnSessionPropertyChanged. A session that already exists is hooked up directly,
            /// because SessionModelChanged does not fire for it.
            /// </summary>
            protected AppMenuContentBase(MainWindow window)
            {
                MainWindow = Application.Current.MainWindow as MainWindow;
                OptionsViewModel = window.OptionsViewModel;
                _viewModelManager.SessionModelChanged += (_, a) =>
                {
                    if (a.OldValue != null)
                    {
                        a.OldValue.PropertyChanged -= OnSessionPropertyChanged;
                    }
                    if (a.NewValue != null)
                    {
                        a.NewValue.PropertyChanged += OnSessionPropertyChanged;
                    }
                    // Recomputes visibility for the new session even when the new value is null.
                    // Until the menu is built, the call returns without effect.
                    OnSessionIsRemoteChanged();
                };
                if (_viewModelManager.Session != null)
                {
                    _viewModelManager.Session.PropertyChanged += OnSessionPropertyChanged;
                    // During construction _saveAs is still null, so this call does nothing; the
                    // subclass's InitializeAppMenu repeats it once the items exist.
                    OnSessionIsRemoteChanged();
                }
                _credentialStorage = Singleton<CredentialStorageFactory>.Instance.CreateCredentialStorage();
            }

            #endregion constructor

            #region properties

            /// <summary>
            /// A command deferred until a save or background pick completes. PerformPendingCommands
            /// runs it and then resets it to null; null means nothing is pending.
            /// </summary>
            public AppMenuCommands? PendingCommand { get; set; }
            /// <summary>
            /// Argument for PendingCommand. Open uses it as a file path and NewWithBackground as a
            /// background path; Close and New ignore it.
            /// </summary>
            public object PendingArgs { get; set; }

            public AppMenuViewModel AppMenuContent => MainWindow.AppMenuContent;

            public QuickAccessBarViewModel QuickAccessBarContent => MainWindow.QuickAccessBarContent;

            public OptionsViewModel OptionsViewModel { get; }

            /// <summary>
            /// Commands PerformPendingCommands knows how to run after a file handler finishes its
            /// own work.
            /// </summary>
            public enum AppMenuCommands
            {
                Close,
                New,
                NewWithBackground,
                Open
            }

            /// <summary>
            /// The window's sliding panel collection, passed on to the import and workspace pages.
            /// </summary>
            public ObservableCollection<SlidingPanel> SlidingPanels => MainWindow.SlidingPanels;

            /// <summary>
            /// Set by the subclasses. ShowReactionImportPage and ShowEmojiInsightsPage select these
            /// items, and they return early while an item is null or holds a different page type.
            /// </summary>
            protected AppMenuItem Import { get; set; }
            protected AppMenuItem WorkspaceInfo { get; set; }

            #endregion properties

            #region methodds

            #region initialization

            /// <summary>
            /// Clears both option lists first, so calling this again replaces the items instead of
            /// duplicating them. File options receive remote status and quick save, then undo and
            /// redo when undo is enabled and not page-scoped. Scope options receive Overview and a
            /// Page entry whose children hold any page-scoped undo/redo plus four navigation
            /// arrows. When remote collaboration is on, they also receive the follow-me toggle.
            /// </summary>
            public virtual void InitializeQuickAccessMenu()
            {
                QuickAccessBarContent.FileOptions.Clear();
                QuickAccessBarContent.ScopeOptions.Clear();

                QuickAccessBarContent.MinMarginLeft = 115;
                QuickAccessBarContent.MinMarginRight = 135;

                // The remote status item starts hidden and shows a fixed cloud icon until the
                // bindings below replace it. Quick save runs QuickSave with no parameter.
                QuickAccessBarContent
                    .AddFileOptions(
                        _remoteStatus = new QuickAccessBarMenuItem(IconSet.CloudCheck,
                                                null,
                                                CommonTx.QuickAccessBar_Cloud_ToolTip_Document_is_stored_online)
                        { IsVisible = false })
                    .AddFileOptions(_quickSave = new QuickAccessBarMenuItem(IconSet.Save,
                                                null,
                                                CommonTx.QuickAccessBar_Save_Quick_save_of_the_current_document,
                                                _viewModelManager.QuickSave));

                // Children of the Page scope entry, added in this order: undo and redo (only with
                // page undo), then left, right, up and down.
                ObservableCollection<QuickAccessBarMenuItem> pageSubItems = new ObservableCollection<QuickAccessBarMenuItem>();

                if (Properties.Settings.Default.Undo_Enabled)
                {
                    string undoToolTip  = CommonTx.QuickAccessBar_ToolTip_Undo_last_action;
                    string redoToolTip  = CommonTx.QuickAccessBar_ToolTip_Redo_last_action;
                    // Visible-space undo only swaps the tooltips; the buttons still go on the file
                    // bar below.
                    if (MainWindow.HistoryManager.UndoTechnique == UndoTechnique.VisibleSpaceUndo)
                    {
                        undoToolTip = CommonTx.QuickAccessBar_ToolTip_Undo_last_action_in_visible_space;
                        redoToolTip = CommonTx.QuickAccessBar_ToolTip_Redo_last_action_in_visible_space;
                    }
                    // Undo and redo share the AppMenuUndo command and are told apart by the
                    // parameter "Undo" or "Redo". With PageUndo they act on the page below, so
                    // they go into the Page submenu instead of the file bar.
                    if (MainWindow.HistoryManager.UndoTechnique != UndoTechnique.PageUndo)
                    {
                        QuickAccessBarContent
                            .AddFileOptions(new QuickAccessBarMenuItem
                                (IconSet.Undo, null, undoToolTip, _viewModelManager.AppMenuUndo, "Undo"))
                            .AddFileOptions(new QuickAccessBarMenuItem
                                (IconSet.Redo, null, redoToolTip, _viewModelManager.AppMenuUndo, "Redo"));
                    }
                    else
                    {
                        pageSubItems.Add(new QuickAccessBarMenuItem(IconSet.Undo, null, CommonTx.QuickAccessBar_ToolTip_Undo_last_action_of_page_below, _viewModelManager.AppMenuUndo, "Undo"));
                        pageSubItems.Add(new QuickAccessBarMenuItem(IconSet.Redo, null, CommonTx.QuickAccessBar_ToolTip_Redo_last_action_of_page_below, _viewModelManager.AppMenuUndo, "Redo"));
                    }
                }

                // The four arrows all use the Navigate command with a direction string as
                // parameter. Overview below uses the same command with "Overview".
                pageSubItems.Add(new QuickAccessBarMenuItem(IconSet.ArrowLeft, null, CommonTx.QuickAccessBar_ToolTip_Navigate_one_page_to_the_left, _viewModelManager.Navigate, "Left"));
                pageSubItems.Add(new QuickAccessBarMenuItem(IconSet.ArrowRight, null, CommonTx.QuickAccessBar_ToolTip_Navigate_one_page_to_the_right, _viewModelManager.Navigate, "Right"));
                pageSubItems.Add(new QuickAccessBarMenuItem(IconSet.ArrowUp, null, CommonTx.QuickAccessBar_ToolTip_Navigate_one_page_up, _viewModelManager.Navigate, "Up"));
                pageSubItems.Add(new QuickAccessBarMenuItem(IconSet.ArrowDown, null, CommonTx.QuickAccessBar_ToolTip_Navigate_one_page_down, _viewModelManager.Navigate, "Down"));

                // The Page entry has no command of its own. It is named PageItem, holds
                // pageSubItems as its children and starts expanded.
                QuickAccessBarContent.AddScopeOptions(new QuickAccessBarMenuItem(IconSet.HomeOverview, 
                                                                                 CommonTx.QuickAccessBar_Overview, 
                                                                                 CommonTx.QuickAccessBar_Overview_ToolTip_Show_hide_overview, 
                                                                                 _viewModelManager.Navigate, 
                                                                                 "Overview"))
                                    .AddScopeOptions(new QuickAccessBarMenuItem(IconSet.PagesSingle,
                                                                                CommonTx.QuickAccessBar_Page,
                                                                                CommonTx.QuickAccessBar_Page_ToolTip_Show_hide_page_submenu)
                                    { Name = "PageItem", Childs = pageSubItems, IsExpanded = true });
        // The toggle is always created, even when remote collaboration is off, because
        // OnSessionIsRemoteChanged sets its visibility unconditionally. It is only added to the
        // bar when remote collaboration is on (a collaboration server is configured).
        _followMeToggle = new QuickAccessBarToggleItem(
            primaryIcon: IconSet.Person,
            secondaryIcon: IconSet.Presenter,
            commandParameter: null,
            toolTip: null,
            enabledCommand: _viewModelManager.SwitchFollowMeMode)
        { IsVisible = false };
                // Only in this branch does the remote status item get live bindings. Otherwise it
                // keeps the fixed icon, the tooltip and the default background set when it was
                // created.
                if (MainWindow.IsRemoteCollaborationEnabled)
                {
                    // Binding the toggle's CommandParameter to its own IsChecked means
                    // SwitchFollowMeMode receives the new checked state as its parameter.
                    var followMeToggleIsCheckedBinding = new Binding(nameof(QuickAccessBarToggleItem.IsChecked)) { Source = _followMeToggle };
                    BindingOperations.SetBinding(_followMeToggle, GenericMenuItem.CommandParameterProperty, followMeToggleIsCheckedBinding);
                    // Each time the session is replaced, the toggle is reset from
                    // MainWindow.IsFollowMeEnabled, so the previous session's checked state does
                    // not carry over.
                    _viewModelManager.SessionModelChanged += (_, __) => _followMeToggle.IsChecked = MainWindow.IsFollowMeEnabled;
                    QuickAccessBarContent.AddScopeOptions(_followMeToggle);

                    // The icon follows the remote queue status through a lookup table. Connecting
                    // and uploading show a syncing cloud, connected shows a checked cloud,
                    // disconnected shows an exclamation sign, and reconnecting shows a no-sync
                    // icon.
                    _remoteStatus.SetBinding(GenericMenuItem.IconProperty,
                                              new Binding($"{nameof(ViewModelManager.RemoteStatus)}.{nameof(RemoteQueueStatusViewModel.Status)}")
                                              {
                                                  Source = _viewModelManager,
                                                  Converter = new MappingConverter
                                                  {
                                                      Map = new Dictionary<object, object>
                                                      {
                                                          { RemoteQueueStatusViewModel.QueueStatus.Connecting, IconSet.CloudSyncing },
                                                          { RemoteQueueStatusViewModel.QueueStatus.Connected, IconSet.CloudCheck },
                                                          { RemoteQueueStatusViewModel.QueueStatus.Uploading, IconSet.CloudSyncing },
                                                          { RemoteQueueStatusViewModel.QueueStatus.Disconnected, IconSet.ExclamationSign },
                                                          { RemoteQueueStatusViewModel.QueueStatus.Reconnecting, IconSet.NoSync}
                                                      }
                                                  }
                                              });
                    // The background turns orange-red for disconnected and reconnecting, and stays
                    // transparent for the other three states.
                    _remoteStatus.SetBinding(QuickAccessBarMenuItem.BackgroundProperty,
                                              new Binding($"{nameof(ViewModelManager.RemoteStatus)}.{nameof(RemoteQueueStatusViewModel.Status)}")
                                              {
                                                  Source = _viewModelManager,
                                                  Converter = new MappingConverter
                                                  {
                                                      Map = new Dictionary<object, object>
                                                      {
                                                          { RemoteQueueStatusViewModel.QueueStatus.Connecting, Brushes.Transparent },
                                                          { RemoteQueueStatusViewModel.QueueStatus.Connected, Brushes.Transparent },
                                                          { RemoteQueueStatusViewModel.QueueStatus.Uploading, Brushes.Transparent },
                                                          { RemoteQueueStatusViewModel.QueueStatus.Disconnected, Brushes.OrangeRed },
                                                          { RemoteQueueStatusViewModel.QueueStatus.Reconnecting, Brushes.OrangeRed}
                                                      }
                                                  }
                                              });
                    // The tooltip is bound to the queue's StatusString, replacing the fixed
                    // "stored online" tooltip given at construction.
                    _remoteStatus.SetBinding(FrameworkContentElement.ToolTipProperty,
                                              new Binding($"{nameof(ViewModelManager.RemoteStatus)}.{nameof(RemoteQueueStatusViewModel.StatusString)}"){Source = _viewModelManager});
                }
            }

            /// <summary>
            /// Only clears the menu. Both subclasses call this first and then add their own items.
            /// </summary>
            public virtual void InitializeAppMenu()
            {

                AppMenuContent.MenuItems.Clear();
            }

            #endregion initialization
                        
            /// <summary>
            /// Inserts before the last two items, which both variants fill with Options and Exit,
            /// so the added item lands just above them. Example: with 10 items, the new item goes
            /// to index 8 and Options and Exit move to 9 and 10. Nothing happens when the menu has
            /// two or fewer items or already contains the item.
            /// </summary>
            public virtual void AddMenuItem(AppMenuItem item)
            {
                if (AppMenuContent.MenuItems.Count > 2 && !AppMenuContent.MenuItems.Contains(item))
                {
                    AppMenuContent.MenuItems.Insert(AppMenuContent.MenuItems.Count - 2, item);
                }
            }

            /// <summary>
            /// Declared async void, so callers cannot await it or catch its exceptions. Items not
            /// in the menu are ignored. If the item is selected, the method waits for the menu to
            /// hide and moves the selection to the first item before removing it, so the selection
            /// does not stay on a removed page.
            /// </summary>
            public virtual async void RemoveMenuItem(AppMenuItem item)
            {
                if (!AppMenuContent.MenuItems.Contains(item))
                {
                    return;
                }
                if (AppMenuContent.CurrentSelectedItem == item)
                {
                    await MainWindow.HideMenu(true);
                    // Safe to call First() here: the menu still contains item, so it is not empty.
                    AppMenuContent.CurrentSelectedItem = AppMenuContent.MenuItems.First();
                }
                AppMenuContent.MenuItems.Remove(item);
            }
            
            /// <summary>
            /// Runs at most one deferred command, then sets PendingCommand back to null. It also
            /// resets when nothing was pending, so a command is not run a second time.
            /// </summary>
            protected void PerformPendingCommands()
            {
                if (PendingCommand != null)
                {
                    switch (PendingCommand)
                    {
                        case AppMenuCommands.Close:
                            {
                                // Close calls the window directly instead of going through a
                                // command.
                                MainWindow.Close();
                                break;
                            }
                        case AppMenuCommands.New:
                            {
                                CommandHelper.ExecuteCommand(
                                    _viewModelManager.New,
                                    new CommandParameterObject(InputContext.CurrentDevice, null, null));
                                break;
                            }
                        case AppMenuCommands.Open:
                            {
                                // Expects PendingArgs to be set along with Open; ToString turns
                                // the stored value into the path string QuickOpen receives.
                                CommandHelper.ExecuteCommand(
                                    _viewModelManager.QuickOpen,
                                    new CommandParameterObject(InputContext.CurrentDevice, PendingArgs.ToString()));
                                break;
                            }
                        case AppMenuCommands.NewWithBackground:
                            {
                                CommandHelper.ExecuteCommand(
                                    _viewModelManager.New,
                                    new CommandParameterObject(InputContext.CurrentDevice, "bgd://" + PendingArgs));
                                break;
                            }
                    }
                }
                PendingCommand = null;
            }

            /// <summary>
            /// Waits for the menu to hide, then opens the chosen file through QuickOpen, passing
            /// the window as an extra argument. The open command is not awaited. Afterwards the
            /// page that raised the event refreshes its file information, and the file's folder is
            /// offered to FavoriteFolders as the current folder.
            /// </summary>
            protected async void OnFileSelectedForLoading(object sender, FileSelectedEventArgs args)
            {
                await MainWindow.HideMenu(true);

                CommandHelper.ExecuteCommand(_viewModelManager.QuickOpen, new CommandParameterObject(InputContext.CurrentDevice, args.FileName),
                    this.MainWindow);

                // Only file dialog pages have file information to refresh; any other sender skips
                // this step.
                if (sender is AppMenuFileDialogPage page)
                {
                    page.UpdateFileInformations();
                }

                FavoriteFolders.Instance.TrySetCurrentFolderFromPathToFile(args.FileName);
            }

            protected async void OnFileSelectedForNewBackground(object sender, FileSelectedEventArgs args)
            {
                await MainWindow.HideMenu(true);

                CommandHelper.ExecuteCommand(_viewModelManager.New, new CommandParameterObject(InputContext.CurrentDevice, "bgd://" + args.FileName),
                    this.MainWindow);
                PerformPendingCommands();
            }

            protected async void OnFileSelectedForChangeBackground(object sender, FileSelectedEventArgs args)
            {
                await MainWindow.HideMenu(true);

                CommandHelper.ExecuteCommand(_viewModelManager.ChangeCanvasBackground, new CommandParameterObject(InputContext.CurrentDevice, "bgd://" + args.FileName),
                    this.MainWindow);
                PerformPendingCommands();
            }

            /// <summary>
            /// Its AddReactions command is disabled while the session is read-only. When run, it
            /// switches to the Import item and opens the emoji step.
            /// </summary>
            protected ReactionContent GetReactionContent() 
            {
                return new ReactionContent()
                {
                    AddReactions = new DelegateCommand(_ => ShowReactionImportPage(), _ => !ViewModelManager.Instance.IsReadOnly)
                };
            }

            /// <summary>
            /// Share page. Each activation starts a client version check without waiting for it.
            /// The close button passes false to HideMenu, where the file handlers pass true. The
            /// title is prefilled through a function, so it reads the session name when the page
            /// asks for it, not when the page is built.
            /// </summary>
            protected AppMenuContentPage GetShareOnlineContent()
            {
                var sharePanel = new ShareContent
                {
                    DataContext                                                = ViewModelManager.Instance,
                    PreFillTitleFunc                                           = () => ViewModelManager.Instance.SessionDisplayName
                };
                sharePanel.Activating += (_, __) => _viewModelManager.RemoteCollaboration.CheckClientVersionAsync().Forget(); 
                sharePanel.CloseClicked += (_, __) => MainWindow.HideMenu(false).Forget(); 
                return sharePanel;
            }

            /// <summary>
            /// QuickOpen opens the chosen online document. The delegate asks remote collaboration
            /// whether a given document id can be opened.
            /// </summary>
            protected OpenOnlineDocumentViewModel GetOpenOnlineDocumentViewModel()
            {
                return new OpenOnlineDocumentViewModel(_viewModelManager.QuickOpen,
                    async documentId => await _viewModelManager.RemoteCollaboration.CheckCanOpenDocument(documentId));
            }

            /// <summary>
            /// Builds the import page. Catalog creation sits in try/catch, so a failure while
            /// reading the plugins is written to the trace log and the page is still built.
            /// </summary>
            protected ImportContent GetImportContent()
            {
                var catalogs = new List<ImportFromCatalogBrowserViewModel>();
                try
                {
                    catalogs.AddRange(AppMenuContentManager.Instance.CatalogBrowser.CatalogPlugins.Select(plugin => new ImportFromCatalogBrowserViewModel(plugin.Name,
                    async (text, number, page) => await plugin.SearchForEntriesAsync(text, number, page))));
                }
                catch (Exception ex)
                {
                    Trace.TraceError($"Error loading catalogs: {ex.Message}\n{ex.StackTrace}");
                }
                // Icon and shape skids get identical resources and the same starting value; the
                // shapes import itself is turned off, while the paper inbox is shown.
                var control = new ImportContent
                {
                    BrowseCommand = _viewModelManager.Import,
                    PinFolderCommand = _viewModelManager.PinFolder,
                    FileImportTypes = ImportOptions.Instance.PanelOptions,
                    DataFormatLookup = ImportOptions.Instance,
                    Catalogs = new ObservableCollection<ImportFromCatalogBrowserViewModel>(catalogs),

                    IconsSkidItemsSource = Application.Current.FindResource("SkidDataColorStrings") as System.Collections.IEnumerable,
                    IconsSkidInitialValue = "3",
                    IconsSkidDataTemplate = Application.Current.FindResource("ImportIconSkidTemplate") as DataTemplate,
                    IconsSkidConverter = Application.Current.FindResource("ColorSchemeIdToBrushConverter") as IValueConverter,

                    ShapesSkidItemsSource = Application.Current.FindResource("SkidDataColorStrings") as System.Collections.IEnumerable,
                    ShapesSkidInitialValue = "3",
                    ShapesSkidDataTemplate = Application.Current.FindResource("ImportIconSkidTemplate") as DataTemplate,
                    ShapesSkidConverter = Application.Current.FindResource("ColorSchemeIdToBrushConverter") as IValueConverter,

                    ShowShapesImport = false,
                    ShowPaperInbox = true,

                    PaperDocumentViewModel = _viewModelManager.PaperDocumentViewModel,
                    DroppedPages = _viewModelManager.DroppedPages,
                    SlidingPanels = SlidingPanels,
                    GetFavoriteEmojis = () =>
                            _viewModelManager.DataModel.ActiveModel.Items
                                             .EnumerateAllItems()
                                             .SelectMany(item => item.Reactions.Where(reaction => reaction.Type == "Emoji")
                                                                     .Select(reaction => reaction.Content))
                                             .Distinct()
                                             .Concat(_viewModelManager.DataModel.ActiveModel.Items
                                                                      .EnumerateAllItems()
                                                                      .Concat(_viewModelManager.DataModel.Background.EnumerateAllItems())
                                                                      .Where(item => item is TextItem t && t.IsEmoji)
                                                                      .Select(item => ((TextItem)item).Text)
                                                                      .Distinct())
                                             .Distinct(),
                    ShowEmojiInsightsPage = new DelegateCommand(_ => ShowEmojiInsightsPage(), _ => !ViewModelManager.Instance.IsReadOnly)
                };
                // Telemetry receives each chosen import type and each drag start from the page.
                control.ImportTypeSelected += TelemetryHelper.Instance.TrackImportTypeSelectedEvent;
                control.ImportDragStarting += TelemetryHelper.Instance.TrackImportDragByTypeEvent;
                // Reports panel metrics when the page unloads. When ImageCountAtLastImport is -1,
                // reporting is skipped and the handler stays attached for the next unload. After
                // reporting once, the handler detaches itself, so later unloads send nothing.
                void OnUnloaded(object s, RoutedEventArgs a)
                {
                    if (control.ImageCountAtLastImport == -1)
                    {
                        return;
                    }
                    // Sends the folder count (0 when the folder list is null), the image count,
                    // and whether the folder selection has a display name.
                    TelemetryHelper.Instance.TrackImportPanelMetrics(control.ImageFolders.Folders?.Count ?? 0, control.ImageCountAtLastImport, control.ImageFolders.DisplayName != null);
                    control.Unloaded -= OnUnloaded;
                }
                control.Unloaded += OnUnloaded;
                return control;
            }

            /// <summary>
            /// Workspace page combining two parts. Its template picker changes the current canvas
            /// background, and its own file list opens documents; both go through the shared
            /// file-selected handlers. Its reaction command opens the import emoji step, as in
            /// GetReactionContent.
            /// </summary>
            protected WorkspaceContent GetWorkspaceContentControl()
            {
                WorkspaceContent workspaceContent = new WorkspaceContent
                {
                    TemplateSelectorContent =
                        {
                            BrowseCommand        = _viewModelManager.ChangeCanvasBackground,
                            PinFolderCommand     = _viewModelManager.PinFolder,
                            StandardTemplates    = AppMenuContentManager.StandardTemplatesList,
                            CustomTemplatesPath  = AppMenuContentManager.TemplatePath,
                            ItemBackgroundImage  = new BitmapImage(new Uri("pack://application:,,,/Resources/Background.png")),
                            TemplateConfirmationLabel = CommonTx.Choose,
                        },
                    SessionViewModel             = ViewModelManager.Instance,
                    PaperDocumentViewModel       = _viewModelManager.PaperDocumentViewModel,
                    DroppedPages                 = _viewModelManager.DroppedPages,
                    SlidingPanels                = SlidingPanels,
                    AddReactions                 = new DelegateCommand(_ => ShowReactionImportPage(), _ => !ViewModelManager.Instance.IsReadOnly),
                    NavigateToItemCommand        = MainWindow.uxMainView.uxWallView.NavigateToItemCommand
                };
                workspaceContent.TemplateSelectorContent.FileSelected += OnFileSelectedForChangeBackground;
                workspaceContent.FileSelected += OnFileSelectedForLoading;
                return workspaceContent;
            }

            /// <summary>
            /// Binds IsEnabled to the inverse of IsReadOnly and returns the same item, so it can
            /// wrap a constructor inline. Both this and IsDisabledForGuests bind IsEnabled, so
            /// applying both to one item keeps only the binding set last.
            /// </summary>
            protected AppMenuItem IsDisabledInReadOnly(AppMenuItem item)
            {
                BindingOperations.SetBinding(item, ContentElement.IsEnabledProperty,
                    new Binding($"{nameof(ViewModelManager.IsReadOnly)}")
                    {
                        Source = ViewModelManager.Instance,
                        Converter = new InvertBoolConverter()
                    });
                return item;
            }

            /// <summary>
            /// Keeps the item enabled only while the user's license is valid, and returns the same
            /// item for inline use.
            /// </summary>
            protected AppMenuItem IsDisabledForGuests(AppMenuItem item)
            {
                BindingOperations.SetBinding(item, ContentElement.IsEnabledProperty,
                    new Binding($"{nameof(UserAuthentication.IsLicenseValid)}")
                    {
                        Source = Singleton<UserAuthentication>.Instance
                    });
                return item;
            }

            /// <summary>
            /// A null property name signals that any property may have changed, so it is handled
            /// like an IsRemote change.
            /// </summary>
            private void OnSessionPropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                if (e.PropertyName == null || e.PropertyName == nameof(Session.IsRemote))
                {
                    OnSessionIsRemoteChanged();
                }
            }

            /// <summary>
            /// Gives local-only items (quick save, save as) and remote-only items (remote status,
            /// follow-me, download copy) opposite visibility. Example: IsRemote true hides quick
            /// save and save as, and shows the other three. The call has no effect until a session
            /// exists and _saveAs is set. It relies on InitializeQuickAccessMenu having created the
            /// bar items first, which CreateAppMenu ensures.
            /// </summary>
            protected void OnSessionIsRemoteChanged()
            {
                if (_viewModelManager.Session != null && _saveAs != null)
                {
                    _quickSave.IsVisible = _saveAs.IsVisible = !_viewModelManager.Session.IsRemote;
                    _remoteStatus.IsVisible = _followMeToggle.IsVisible = _saveCopy.IsVisible = _viewModelManager.Session.IsRemote;
                }
            }

            #endregion methodds

            /// <summary>
            /// Subscribes before changing the selection, so the page moves to the emoji step when
            /// it is activated. The handler runs once and removes itself, so later activations of
            /// the import page do not jump there again.
            /// </summary>
            private void ShowReactionImportPage()
            {
                if (!(Import?.Content is ImportContent importContent))
                {
                    return;
                }
                void OnActivated(object sender, EventArgs args)
                {
                    importContent.NavigateToEmojiStep();
                    importContent.Activated -= OnActivated;
                }
                importContent.Activated += OnActivated;
                AppMenuContent.CurrentSelectedItem = Import;
            }

            /// <summary>
            /// Uses the same one-shot activation pattern as ShowReactionImportPage, with the
            /// workspace page's emoji insights view in place of the emoji step.
            /// </summary>
            private void ShowEmojiInsightsPage()
            {
                if (!(WorkspaceInfo?.Content is WorkspaceContent workspaceContentPage))
                {
                    return;
                }

                void OnActivated(object sender, EventArgs e)
                {
                    workspaceContentPage.NavigateToEmojiInsights();
                    workspaceContentPage.Activated -= OnActivated;
                }

                workspaceContentPage.Activated += OnActivated;
                AppMenuContent.CurrentSelectedItem = WorkspaceInfo;
            }
        }

        /// <summary>
        /// Wall variant. Save as, download copy and export open file dialog pages inside the menu,
        /// and the quick access bar options are mirrored into the menu.
        /// </summary>
        public class WallAppMenuContent : AppMenuContentBase
        {
            #region methodds

            public WallAppMenuContent(MainWindow window) : base(window) { }

            #region initialization

            /// <summary>
            /// Adds items in display order and leaves Options and Exit last, which AddMenuItem
            /// relies on. Share appears only when RemoteConfiguration reports collaboration
            /// enabled; the configuration object is disposed right after it is read.
            /// </summary>
            public override void InitializeAppMenu()
            {
                base.InitializeAppMenu();

                AppMenuContent.TitleContent = GetTitleContentControl();

                AppMenuContent
                    .Add(WorkspaceInfo = new AppMenuItem(IconSet.Info, CommonTx.Menu_Workspace, CommonTx.Menu_ToolTip_Get_information_about_this_workspace, GetWorkspaceContentControl()))

                    .Add(IsDisabledForGuests(new AppMenuItem(IconSet.NewDocument, CommonTx.Menu_New, CommonTx.Menu_ToolTip_Create_a_new_document, GetNewContentControl())))

                    .Add(new AppMenuItem(IconSet.FolderOpen, CommonTx.Menu_Open, CommonTx.Menu_ToolTip_Open_an_existing_document, GetOpenContentControl()));

                // SaveCopy and SaveAs are named so ShowSaveCopyPage, ShowSaveAsPage and
                // UpdateFileInformations can find them by name.
                AppMenuContent
                    .Add(_saveCopy = IsDisabledForGuests(new AppMenuItem(IconSet.Download, CommonTx.Menu_Download_copy, CommonTx.Menu_ToolTip_Download_a_copy_of_this_document, GetSaveCopyContentControl()) 
                        { Name = "SaveCopy" }))
                    .Add(_saveAs = IsDisabledForGuests(new AppMenuItem(IconSet.Save, CommonTx.Menu_Save_as, CommonTx.Menu_ToolTip_Save_document_as, GetSaveAsContentControl()) 
                        { Name = "SaveAs" }));
                using (var config = new RemoteConfiguration())
                {
                    if (config.RemoteCollaborationEnabled)
                    {
                        AppMenuContent
                            .Add(IsDisabledForGuests(new AppMenuItem(IconSet.Share, CommonTx.Menu_Share, CommonTx.Menu_ToolTip_Share_document_online, GetShareOnlineContent())));
                    }
                }

                AppMenuContent
                    .Add(IsDisabledForGuests(new AppMenuItem(IconSet.Export, CommonTx.Menu_Export, CommonTx.Menu_ToolTip_Export_document, GetExportContentControl())))
                    .Add(Import = IsDisabledInReadOnly(new AppMenuItem(IconSet.Import, CommonTx.Menu_Import, CommonTx.Menu_ToolTip_Import_items_to_document, GetImportContent()){ IsMinimizable = true }))

                    .Add(new AppMenuItem(IconSet.Help, CommonTx.Menu_Help, CommonTx.Menu_ToolTip_Open_help_and_about_info, new HelpAboutContent()))
                    .Add(new AppMenuItem(IconSet.Settings, CommonTx.Menu_Options, CommonTx.Menu_ToolTip_Open_options,
                        new OptionsContent { DataContext = OptionsViewModel }))

                    .Add(new AppMenuItem(IconSet.Cancel, CommonTx.Menu_Exit, CommonTx.Menu_ToolTip_Exit_the_application, new ExitContent()));

                // Copies the bar items as they are at this moment. CreateAppMenu builds them
                // first; items added to the bar later are not copied.
                AppMenuContent.FileOptions.AddRange(QuickAccessBarContent.FileOptions);
                AppMenuContent.ScopeOptions.AddRange(QuickAccessBarContent.ScopeOptions);

                // Applies remote/local visibility now that _saveAs and _saveCopy exist; earlier
                // calls had no effect.
                OnSessionIsRemoteChanged();
            }

            #region helper methods

            /// <summary>
            /// Selects the item named SaveAs. Users without a valid license get nothing, matching
            /// the guest-disabled menu item.
            /// </summary>
            public void ShowSaveAsPage()
            {
                if (!Singleton<UserAuthentication>.Instance.IsLicenseValid)
                {
                    return;
                }
                AppMenuItem saveAsItem = AppMenuContent.GetAppMenuItemByName("SaveAs");
                if (saveAsItem != null)
                {
                    AppMenuContent.CurrentSelectedItem = saveAsItem;
                }
            }

            /// <summary>
            /// Selects the item named SaveCopy, under the same license check as ShowSaveAsPage.
            /// </summary>
            public void ShowSaveCopyPage()
            {
                if (!Singleton<UserAuthentication>.Instance.IsLicenseValid)
                {
                    return;
                }
                AppMenuItem saveCopyItem = AppMenuContent.GetAppMenuItemByName("SaveCopy");
                if (saveCopyItem != null)
                {
                    AppMenuContent.CurrentSelectedItem = saveCopyItem;
                }
            }

            #endregion helper methods

            #endregion initialization

            #region builder methods

            /// <summary>
            /// Title area of the menu, bound to the session view model.
            /// </summary>
            private ThumbnailContent GetTitleContentControl()
            {
                return new ThumbnailContent { SessionViewModel = ViewModelManager.Instance };
            }

            /// <summary>
            /// Info page whose template picker changes the current canvas background through
            /// OnFileSelectedForChangeBackground.
            /// </summary>
            private InfoContent GetInfoContentControl()
            {
                var infoPanel = new InfoContent
                {
                    TemplateSelectorContent =
                        {
                            BrowseCommand = _viewModelManager.ChangeCanvasBackground,
                            PinFolderCommand     = _viewModelManager.PinFolder,
                            StandardTemplates = AppMenuContentManager.StandardTemplatesList,
                            CustomTemplatesPath = AppMenuContentManager.TemplatePath,
                            ItemBackgroundImage = new BitmapImage(new Uri("pack://application:,,,/Resources/Background.png")),
                            TemplateConfirmationLabel = CommonTx.Choose,
                        },
                };
                infoPanel.TemplateSelectorContent.FileSelected += OnFileSelectedForChangeBackground;
                infoPanel.SessionViewModel = ViewModelManager.Instance;
                return infoPanel;
            }

            /// <summary>
            /// New page. Picking a template or a browsed file starts a new document with that
            /// background through OnFileSelectedForNewBackground.
            /// </summary>
            private TemplateSelectorContent GetNewContentControl()
            {
                var templateSelectorContent = new TemplateSelectorContent
                {
                    BrowseCommand = _viewModelManager.NewWithBackground,
                    PinFolderCommand = _viewModelManager.PinFolder,
                    StandardTemplates = AppMenuContentManager.StandardTemplatesList,
                    CustomTemplatesPath = AppMenuContentManager.TemplatePath,
                    ItemBackgroundImage = new BitmapImage(new Uri("pack://application:,,,/Resources/Background.png")),
                };
                templateSelectorContent.FileSelected += OnFileSelectedForNewBackground;
                templateSelectorContent.SessionViewModel = ViewModelManager.Instance;
                return templateSelectorContent;
            }

            /// <summary>
            /// Open page with four filters: two from the file type helper and two fixed extensions,
            /// .pinboard and .brainstorm, which share one caption. The online open view model is
            /// attached only when remote collaboration is on.
            /// </summary>
            private OpenContent GetOpenContentControl()
            {
                var openPanel = new OpenContent
                {
                    BrowseCommand = _viewModelManager.Open,
                    PinFolderCommand = _viewModelManager.PinFolder,
                    Filters = new ObservableCollection<FileDialogFilter>
                              { JalnezoFileType.GetJalnezoFilesDialogFilter(), 
                                JalnezoFileType.GetCurrentAppFilesDialogFilter(), 
                                new FileDialogFilter("pinboard", CommonTx.FileDialogFilter_Jalnezo_Flow_document, "*.pinboard"), 
                                new FileDialogFilter("brainstorm", CommonTx.FileDialogFilter_Jalnezo_Flow_document, "*.brainstorm") }
                };
                if (MainWindow.IsRemoteCollaborationEnabled)
                {
                    openPanel.OpenOnlineViewModel = GetOpenOnlineDocumentViewModel();
                }

                openPanel.FileSelected += OnFileSelectedForLoading;
                openPanel.SessionViewModel = ViewModelManager.Instance;
                return openPanel;
            }

            /// <summary>
            /// Save As page limited to the current app's file type. The chosen path goes to
            /// OnFileSelectedForSaving.
            /// </summary>
            private SaveAsContent GetSaveAsContentControl()
            {
                var saveAsPanel = new SaveAsContent
                {
                    BrowseCommand = _viewModelManager.SaveAs,
                    PinFolderCommand = _viewModelManager.PinFolder,
                    Filters = new ObservableCollection<FileDialogFilter> {JalnezoFileType.GetCurrentAppFilesDialogFilter()}
                };
                saveAsPanel.FileSelected += OnFileSelectedForSaving;
                saveAsPanel.SessionViewModel = ViewModelManager.Instance;
                return saveAsPanel;
            }

            /// <summary>
            /// Uses the same page type as Save As, with the download-copy command, its own dialog
            /// title and OnFileSelectedForSavingCopy.
            /// </summary>
            private SaveAsContent GetSaveCopyContentControl()
            {
                var saveCopyPanel = new SaveAsContent
                {
                    BrowseCommand = _viewModelManager.SaveCopyDialog,
                    PinFolderCommand = _viewModelManager.PinFolder,
                    Filters = new ObservableCollection<FileDialogFilter> {JalnezoFileType.GetCurrentAppFilesDialogFilter()},
                    Title = CommonTx.FileDialog_Title_Select_download_folder
                };
                saveCopyPanel.FileSelected += OnFileSelectedForSavingCopy;
                saveCopyPanel.SessionViewModel = ViewModelManager.Instance;
                return saveCopyPanel;
            }

            /// <summary>
            /// Export page whose format list comes from the export handler's document options. The
            /// chosen path goes to OnFileSelectedForExport.
            /// </summary>
            private ExportContent GetExportContentControl()
            {
                var exportPanel = new ExportContent
                {
                    BrowseCommand = _viewModelManager.Export,
                    PinFolderCommand = _viewModelManager.PinFolder,
                    ExportOptions = ExportHandler.Instance.DocumentExportOptions
                };
                exportPanel.FileSelected += OnFileSelectedForExport;
                exportPanel.SessionViewModel = ViewModelManager.Instance;
                return exportPanel;
            }

            #endregion builder methods

            #region event handler

            /// <summary>
            /// Saves to the chosen path with QuickSave, refreshes the Save As and Open pages, then
            /// runs any deferred command (for example Close) that was waiting for the save.
            /// </summary>
            private async void OnFileSelectedForSaving(object sender, FileSelectedEventArgs args)
            {
                await MainWindow.HideMenu(true);

                CommandHelper.ExecuteCommand(_viewModelManager.QuickSave, new CommandParameterObject(InputContext.CurrentDevice, args.FileName), this.MainWindow);
                UpdateFileInformations();
                PerformPendingCommands();
            }

            /// <summary>
            /// Writes a copy through SaveCopy. The current document's file information is not
            /// refreshed here; any deferred command runs afterwards.
            /// </summary>
            private async void OnFileSelectedForSavingCopy(object sender, FileSelectedEventArgs args)
            {
                await MainWindow.HideMenu(true);

                CommandHelper.ExecuteCommand(_viewModelManager.SaveCopy, new CommandParameterObject(InputContext.CurrentDevice, args.FileName), this.MainWindow);
                PerformPendingCommands();
            }

            /// <summary>
            /// Reads the export format from the selected menu item's page. If that page is not an
            /// ExportContent, a debug assertion fires and nothing is exported.
            /// </summary>
            private async void OnFileSelectedForExport(object sender, FileSelectedEventArgs args)
            {
                await MainWindow.HideMenu(true);
                if (AppMenuContent.CurrentSelectedItem.Content is ExportContent exportContent == false)
                {
                    Debug.Assert(AppMenuContent.CurrentSelectedItem.Content is ExportContent, "AppMenuContent.CurrentSelectedItem has no ExportContent");
                    return;
                }

                // The definition stored under SelectedType is paired with the chosen path into the
                // export parameter.
                var exportDefinition = exportContent.ExportOptions[exportContent.SelectedType];

                CommandHelper.ExecuteCommand(_viewModelManager.QuickExport,
                    new CommandParameterObject(InputContext.CurrentDevice, null, new DocumentExportParameter(exportDefinition, args.FileName)),
                    this.MainWindow);

                exportContent.UpdateFileInformations();
            }
            /// <summary>
            /// Refreshes Save As first. If that item is missing or is not a file dialog page, the
            /// method returns before Open is refreshed.
            /// </summary>
            private void UpdateFileInformations()
            {
                AppMenuItem saveAsItem = AppMenuContent.GetAppMenuItemByName("SaveAs");
                if (saveAsItem == null || !(saveAsItem.Content is AppMenuFileDialogPage))
                {
                    return;
                }
                ((AppMenuFileDialogPage)saveAsItem.Content).UpdateFileInformations();

                AppMenuItem openItem = AppMenuContent.GetAppMenuItemByName("Open");
                if (openItem != null && openItem.Content is AppMenuFileDialogPage)
                {
                    ((AppMenuFileDialogPage)openItem.Content).UpdateFileInformations();
                }
            }
            #endregion event handler

    #endregion methodds
        }

        /// <summary>
        /// Desktop variant. Download copy, save as, export and exit run commands directly instead
        /// of opening pages, Open uses a cached recent-files page, and an extra bar toggle switches
        /// between finger and pen drawing.
        /// </summary>
        public class DesktopAppMenuContent : AppMenuContentBase
        {
            private QuickAccessBarToggleItem _disableTouchDrawingButton;
            private OpenRecentContent _openRecentContent;

            public DesktopAppMenuContent(MainWindow window) : base(window)
            {
                // Touch drawing toggle. As with follow-me, its CommandParameter is bound to its
                // own IsChecked, so SwitchInteractionMode receives the new state.
                _disableTouchDrawingButton = new QuickAccessBarToggleItem(primaryIcon: IconSet.FingerPainting, 
                                                                                       secondaryIcon: IconSet.PenPainting, 
                                                                                       enabledCommand: _viewModelManager.SwitchInteractionMode);

                Binding bind = new Binding("IsChecked"){ Source = _disableTouchDrawingButton};
                BindingOperations.SetBinding(_disableTouchDrawingButton, GenericMenuItem.CommandParameterProperty, bind);
                // Sets the initial checked state and tooltip from the window's current mode, then
                // repeats this on each InteractionModeChanged.
                UpdateInteractionModeTooltip();
                window.InteractionModeChanged += (_, __) => UpdateInteractionModeTooltip();
            }

            /// <summary>
            /// Items built with a null page and a trailing command run that command instead of
            /// opening a page. Options and Exit stay last for AddMenuItem. Share depends on
            /// MainWindow.IsRemoteCollaborationEnabled here, not on RemoteConfiguration.
            /// </summary>
            public override void InitializeAppMenu()
            {
                base.InitializeAppMenu();

                AppMenuContent
                    .Add(WorkspaceInfo = new AppMenuItem(IconSet.Info, CommonTx.Menu_Workspace, CommonTx.Menu_ToolTip_Get_information_about_this_workspace, GetWorkspaceContentControl()))

                    .Add(IsDisabledForGuests(new AppMenuItem(IconSet.NewDocument, CommonTx.Menu_New, CommonTx.Menu_ToolTip_Create_a_new_document, GetNewContentControl())))

                    .Add(new AppMenuItem(IconSet.FolderOpen, CommonTx.Menu_Open, CommonTx.Menu_ToolTip_Open_an_existing_document, GetOpenContentControl()) 
                        { Name = "Open" });
                AppMenuContent
                    .Add(_saveCopy = IsDisabledForGuests(new AppMenuItem(IconSet.Download, CommonTx.Menu_Download_copy, CommonTx.Menu_ToolTip_Download_a_copy_of_this_document, null, _viewModelManager.SaveCopyDialog) 
                        { Name = "SaveCopy" }))
                    .Add(_saveAs = IsDisabledForGuests(new AppMenuItem(IconSet.Save, CommonTx.Menu_Save_as, CommonTx.Menu_ToolTip_Save_document_as, null, _viewModelManager.SaveAs)));
                if (MainWindow.IsRemoteCollaborationEnabled)
                {
                    AppMenuContent
                        .Add(IsDisabledForGuests(new AppMenuItem(IconSet.Share, CommonTx.Menu_Share, CommonTx.Menu_ToolTip_Share_document_online, GetShareOnlineContent())));
                }

                AppMenuContent
                    .Add(IsDisabledForGuests(new AppMenuItem(IconSet.Export, CommonTx.Menu_Export, CommonTx.Menu_ToolTip_Export_document, null, _viewModelManager.Export)))
                    .Add(Import = IsDisabledInReadOnly(new AppMenuItem(IconSet.Import, CommonTx.Menu_Import, CommonTx.Menu_ToolTip_Import_items_to_document, GetImportContent())))


                    .Add(new AppMenuItem(IconSet.Help, CommonTx.Menu_Help, CommonTx.Menu_ToolTip_Open_help_and_about_info, new HelpAboutContent()))
                    .Add(new AppMenuItem(IconSet.Settings, CommonTx.Menu_Options, CommonTx.Menu_ToolTip_Open_options,
                        new OptionsContent { DataContext = OptionsViewModel }))

                    .Add(new AppMenuItem(IconSet.Cancel, CommonTx.Menu_Exit, CommonTx.Menu_ToolTip_Exit_the_application, null, _viewModelManager.CloseApplication));

                // Leaves no page selected after building. RemoveMenuItem in this class follows the
                // same rule.
                AppMenuContent.CurrentSelectedItem = null;
                OnSessionIsRemoteChanged();
            }

            /// <summary>
            /// After the base class rebuilds the file options, the touch toggle goes in at index 1,
            /// between remote status and quick save.
            /// </summary>
            public override void InitializeQuickAccessMenu()
            {
                base.InitializeQuickAccessMenu();
                QuickAccessBarContent.FileOptions.Insert(1, _disableTouchDrawingButton);
            }

            /// <summary>
            /// Unlike the base version, removing the selected item leaves nothing selected instead
            /// of selecting the first item.
            /// </summary>
            public override async void RemoveMenuItem(AppMenuItem item)
            {
                if (!AppMenuContent.MenuItems.Contains(item))
                {
                    return;
                }
                if (AppMenuContent.CurrentSelectedItem == item)
                {
                    await MainWindow.HideMenu(true);
                    AppMenuContent.CurrentSelectedItem = null;
                }
                AppMenuContent.MenuItems.Remove(item);
            }

            #region helper methods

            /// <summary>
            /// Same as the wall info page, except the picker's browse action is set through
            /// SelectCustomTemplateCommmand and there is no pin-folder command or confirmation
            /// label.
            /// </summary>
            private InfoContent GetInfoContentControl()
            {
                var infoPanel = new InfoContent
                {
                    TemplateSelectorContent =
                        {
                            SelectCustomTemplateCommmand = _viewModelManager.ChangeCanvasBackground, 
                            StandardTemplates = AppMenuContentManager.StandardTemplatesList,
                            CustomTemplatesPath = AppMenuContentManager.TemplatePath,
                            ItemBackgroundImage = new BitmapImage(new Uri("pack://application:,,,/Resources/Background.png")),
                        }
                };
                infoPanel.TemplateSelectorContent.FileSelected += OnFileSelectedForChangeBackground;
                infoPanel.SessionViewModel = ViewModelManager.Instance;
                return infoPanel;
            }

            /// <summary>
            /// New page wired like the wall version, with the browse action set through
            /// SelectCustomTemplateCommmand.
            /// </summary>
            private TemplateSelectorContent GetNewContentControl()
            {
                var templateSelectorContent = new TemplateSelectorContent
                {
                    SelectCustomTemplateCommmand = _viewModelManager.NewWithBackground,
                    StandardTemplates = AppMenuContentManager.StandardTemplatesList,
                    CustomTemplatesPath = AppMenuContentManager.TemplatePath,
                    ItemBackgroundImage = new BitmapImage(new Uri("pack://application:,,,/Resources/Background.png")),
                };
                templateSelectorContent.FileSelected += OnFileSelectedForNewBackground;
                templateSelectorContent.SessionViewModel = ViewModelManager.Instance;
                return templateSelectorContent;
            }

            /// <summary>
            /// Caches the page, so repeated calls return the same instance and its FileSelected
            /// handler is attached only once.
            /// </summary>
            private OpenRecentContent GetOpenContentControl()
            {
                if (_openRecentContent != null)
                {
                    return _openRecentContent;
                }
                _openRecentContent = new OpenRecentContent {
                    BrowseCommand                        = _viewModelManager.Open,
                    SessionViewModel                     = ViewModelManager.Instance
                };
                if (MainWindow.IsRemoteCollaborationEnabled)
                {
                    _openRecentContent.OpenOnlineViewModel = GetOpenOnlineDocumentViewModel();
                }
                _openRecentContent.FileSelected += OnFileSelectedForLoading;
                return _openRecentContent;
            }
            
            /// <summary>
            /// Mouse mode means unchecked, and any other mode means checked; IsChecked is written
            /// only when it differs. The tooltip then reports finger drawing as off when checked
            /// and on when unchecked.
            /// </summary>
            private void UpdateInteractionModeTooltip()
            {
                if (MainWindow.InteractionMode == AppInteractionMode.Mouse)
                {
                    if (_disableTouchDrawingButton.IsChecked)
                    {
                        _disableTouchDrawingButton.IsChecked = false;
                    }
                }
                else
                {
                    if (!_disableTouchDrawingButton.IsChecked)
                    {
                        _disableTouchDrawingButton.IsChecked = true;
                    }
                }
                if (_disableTouchDrawingButton.IsChecked)
                {
                    _disableTouchDrawingButton.ToolTip = CommonTx.QuickAccessBar_ToolTip_Finger_drawing_mode_is_turned_off;
                }
                else
                {
                    _disableTouchDrawingButton.ToolTip = CommonTx.QuickAccessBar_ToolTip_Finger_drawing_mode_is_turned_on;
                }
            }

            #endregion helper methods
        }
    }
}
