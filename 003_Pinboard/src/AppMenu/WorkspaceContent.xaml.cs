/*
 * Drives an app-menu page that shows information about the current workspace: its recent files,
 * file location and share URL, a template selector, a paper inbox, and an insights area for
 * reactions, links and text search. A wizard-like panel (uxWorkspaceInfoPanel) switches between
 * steps. Each step change re-runs the matching analysis over the active data model and resets both
 * search boxes and the text results. Reaction and link analysis read every top-level item and one
 * level of ItemStack children. Their results are published through dependency properties that the
 * XAML binds to. Reaction groups and single reacted items can be dragged out as cloned content,
 * and clearing reactions is wrapped in one HistoryManager batch.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Data;
using InputFramework.MultiUserControls;
using InputFramework.MultiUserControls.Controls;
using InputFramework.MultiUserControls.Controls.SlidingPanel;
using InputFramework.MultiUserControls.Resources.i18n;
using InterchangeFormat;
using InterchangeFormat.Common;
using InterchangeFormat.Pinboard;
using Microsoft.Surface.Presentation;
using Pinboard;
using Pinboard.DataModel;
using Pinboard.Undo;
using Pinboard.View.Viewer;
using PixelLab.Common;
using Pinboard.AppMenu.Utilities;
using InputFramework.MultiUserControls.Controls.AppMenu;
using AppMenuImportPage;
using AppMenuImportPage.Controls;
using InputFramework.MultiUserControls.Controls.AppMenu.AppMenuDefaultPages;
using InputFramework.MultiUserControls.Files;
using InputFramework.MultiUserControls.Utilities;
using static Pinboard.Utilities.ClipboardExporter;
using InputFramework.WPFDevices;
using InputFramework.MultiUserControls.Ink.InkRecognition;
using Button = InputFramework.MultiUserControls.Controls.Button;
using CheckBox = InputFramework.MultiUserControls.Controls.CheckBox;
using Expander = InputFramework.MultiUserControls.Controls.Expander;

namespace Pinboard.AppMenu
{
    public partial class WorkspaceContent : AppMenuContentPage
    {
        /// <summary>
        /// Session state that OnActivate refreshes and OnCurrentStepChanged reads; the page also
        /// reads IsReadOnly, FileName and SessionDisplayName from it, so it must be set before the
        /// page is activated.
        /// </summary>
        public static readonly DependencyProperty SessionViewModelProperty = DependencyProperty.Register("SessionViewModel", typeof(ViewModelManager), typeof(WorkspaceContent), new PropertyMetadata());

        public static readonly DependencyProperty PaperDocumentViewModelProperty = DependencyProperty.Register("PaperDocumentViewModel", typeof(Paper.ViewModel.DocumentViewModel), typeof(WorkspaceContent), new PropertyMetadata());

        /// <summary>
        /// Handed unchanged to each PaperInbox created by OnSlidingGateShortcutClicked, so those
        /// panels and this page share one collection instance.
        /// </summary>
        public static readonly DependencyProperty DroppedPagesProperty = DependencyProperty.Register("DroppedPages", typeof(ObservableCollection<Guid>), typeof(WorkspaceContent), new PropertyMetadata());

        /// <summary>
        /// Host collection for sliding panels; OnSlidingGateShortcutClicked adds to it, and each
        /// panel's close command removes its own panel again.
        /// </summary>
        public static readonly DependencyProperty SlidingPanelsProperty = DependencyProperty.Register("SlidingPanels", typeof(ObservableCollection<SlidingPanel>), typeof(WorkspaceContent), new PropertyMetadata());

        /// <summary>
        /// Rebuilt by AnalyseReactions: one entry per distinct reaction content, each holding the
        /// items that carry it. AnalyseReactions finally assigns a freshly sorted collection, so
        /// bindings receive a new instance rather than a reordering.
        /// </summary>
        public static readonly DependencyProperty ReactionCollectionsProperty = DependencyProperty.Register("ReactionCollections", typeof(ObservableCollection<ReactionCollection>), typeof(WorkspaceContent), new PropertyMetadata(new ObservableCollection<ReactionCollection>()));

        public static readonly DependencyProperty AddReactionsProperty = DependencyProperty.Register("AddReactions", typeof(DelegateCommand), typeof(WorkspaceContent));

        /// <summary>
        /// Set by AnalyseLinks to a ListCollectionView; OnSearchLinks casts it back to that type,
        /// so the links step must have been analysed before a link search runs.
        /// </summary>
        public static readonly DependencyProperty LinkCollectionViewProperty = DependencyProperty.Register("LinkCollectionView", typeof(ICollectionView), typeof(WorkspaceContent), new PropertyMetadata());

        public static readonly DependencyProperty NavigateToItemCommandProperty = DependencyProperty.Register("NavigateToItemCommand", typeof(DelegateCommand), typeof(WorkspaceContent), new PropertyMetadata());

        /// <summary>
        /// Removes a single reaction kind, whose content string is the command parameter, from
        /// every item; see ExecuteClearReactions.
        /// </summary>
        public DelegateCommand ClearReactions { get; } = new DelegateCommand();


        /// <summary>
        /// Can execute only for a non-empty string parameter (OnCanSearchText); runs the
        /// asynchronous text and ink search.
        /// </summary>
        public DelegateCommand TextSearchSearchCommand { get; } = new DelegateCommand();

        public DelegateCommand ShowLinksSearchCommand { get; } = new DelegateCommand();
        /// <summary>
        /// Holds at most one TextSearchResult after a search, because OnSearchText clears the
        /// collection before adding.
        /// </summary>
        public ObservableCollection<TextSearchResult> TextSearchResults { get; set; } = new ObservableCollection<TextSearchResult>();

        public WorkspaceContent()
        {
            // Command handlers are attached before InitializeComponent loads the XAML; the two
            // event subscriptions below must follow it, because the ux fields are assigned during
            // InitializeComponent.
            ClearReactions.CanExecuteTargets += _ => true;
            ClearReactions.ExecuteTargets += ExecuteClearReactions;
            TextSearchSearchCommand.CanExecuteTargets += OnCanSearchText;
            TextSearchSearchCommand.ExecuteTargets += OnSearchText;
            ShowLinksSearchCommand.CanExecuteTargets += _ => true;
            ShowLinksSearchCommand.ExecuteTargets += OnSearchLinks;
            InitializeComponent();
            uxWorkspaceInfoPanel.CurrentStepChanged += OnCurrentStepChanged;
            uxWorkspaceInfoExpander.IsExpandedChanged += OnIsExpandedChanged;
        }

        public event OpenRecentContent.FileSelectedEventHandler FileSelected;

        public ViewModelManager SessionViewModel
        {
            get => (ViewModelManager)GetValue(SessionViewModelProperty);
            set => SetValue(SessionViewModelProperty, value);
        }

        public Paper.ViewModel.DocumentViewModel PaperDocumentViewModel
        {
            get => (Paper.ViewModel.DocumentViewModel)GetValue(PaperDocumentViewModelProperty);
            set => SetValue(PaperDocumentViewModelProperty, value);
        }

        public ObservableCollection<Guid> DroppedPages
        {
            get => (ObservableCollection<Guid>)GetValue(DroppedPagesProperty);
            set => SetValue(DroppedPagesProperty, value);
        }

        public ObservableCollection<SlidingPanel> SlidingPanels
        {
            get => (ObservableCollection<SlidingPanel>)GetValue(SlidingPanelsProperty);
            set => SetValue(SlidingPanelsProperty, value);
        }

        public ObservableCollection<ReactionCollection> ReactionCollections
        {
            get => (ObservableCollection<ReactionCollection>)GetValue(ReactionCollectionsProperty);
            set => SetValue(ReactionCollectionsProperty, value);
        }

        public DelegateCommand AddReactions
        {
            get => (DelegateCommand)GetValue(AddReactionsProperty);
            set => SetValue(AddReactionsProperty, value);
        }

        public ICollectionView LinkCollectionView
        {
            get => (ICollectionView)GetValue(LinkCollectionViewProperty);
            set => SetValue(LinkCollectionViewProperty, value);
        }

        public DelegateCommand NavigateToItemCommand
        {
            get => (DelegateCommand)GetValue(NavigateToItemCommandProperty);
            set => SetValue(NavigateToItemCommandProperty, value);
        }

        public TemplateSelectorContent TemplateSelectorContent
        {
            get { return uxTemplateSelector; }
        }

        /// <summary>
        /// Resets the page each time the menu shows it: property notifications are re-raised, lists
        /// scroll to top, search input and results are cleared, and the expander is reopened. The
        /// step handler is then called directly, so the current step's analysis is redone with
        /// fresh data even though the step itself did not change.
        /// </summary>
        public override void OnActivate()
        {
            SessionViewModel.RaiseAllPropertiesChanged();
            uxRecentWorkspacesScrollViewer.ScrollToTop();
            uxInsightsScrollViewer.ScrollToTop();
            TextSearchResults.Clear();
            uxTextSearchKeyboardTextBox.CurrentInput = null;
            uxShowLinkSearchKeyboardTextBox.CurrentInput = null;
            uxWorkspaceInfoExpander.IsExpanded = true;
            OnCurrentStepChanged(this, EventArgs.Empty);
        }

        public void NavigateToEmojiInsights()
        {
            // Passes a null event argument, which OnEmojiShortcutClicked tolerates by checking e
            // before marking it handled.
            OnEmojiShortcutClicked(this, null);
        }

        /// <summary>
        /// Acts only while the workspace-info expander is the current step. Expanded: the panel
        /// height becomes NaN, which WPF treats as auto-size, and the template selector is hidden
        /// and deactivated. Collapsed: the panel gets the fixed WizardExpanderHeight resource and
        /// the selector is shown and activated, so collapsing effectively swaps the expander's
        /// content for the template picker.
        /// </summary>
        private void OnIsExpandedChanged(object sender, EventArgs e)
        {
            if (uxWorkspaceInfoExpander.IsExpanded && uxWorkspaceInfoPanel.CurrentStep == uxWorkspaceInfoExpander)
            {
                uxWorkspaceInfoPanel.Height = double.NaN;
                uxTemplateSelector.Visibility = Visibility.Collapsed;
                uxTemplateSelector.OnDeactivate();
            }
            else if (uxWorkspaceInfoPanel.CurrentStep == uxWorkspaceInfoExpander)
            {
                // The cast assumes the application resource exists and is a double; a missing key
                // would yield null and the unboxing would throw.
                uxWorkspaceInfoPanel.Height = (double)Application.Current.Resources["WizardExpanderHeight"];
                uxTemplateSelector.Visibility = Visibility.Visible;
                uxTemplateSelector.OnActivate();
            }
        }

        /// <summary>
        /// Called both for real step changes and directly from OnActivate. The reactions and links
        /// steps rebuild their data each time they are entered. Whatever the step, both keyboard
        /// text boxes are collapsed and emptied and text results are dropped, so search state never
        /// carries over between steps.
        /// </summary>
        private void OnCurrentStepChanged(object sender, EventArgs e)
        {
            if (uxWorkspaceInfoPanel.CurrentStep == uxReactions)
            {
                AnalyseReactions();
            }
            else if (uxWorkspaceInfoPanel.CurrentStep == uxShowLinks)
            {
                AnalyseLinks();
            }
            else if (uxWorkspaceInfoPanel.CurrentStep == uxWorkspaceInfoExpander)
            {
                uxWorkspaceInfoExpander.Selected = SessionViewModel.SessionDisplayName;
            }
            uxShowLinkSearchKeyboardTextBox.CollapseKeyboard(true);
            uxShowLinkSearchKeyboardTextBox.CurrentInput = null;
            uxTextSearchKeyboardTextBox.CollapseKeyboard(true);
            uxTextSearchKeyboardTextBox.CurrentInput = null;
            TextSearchResults.Clear();
        }

        /// <summary>
        /// Collapsing the expander triggers OnIsExpandedChanged, which is what actually shows and
        /// activates the template selector; this handler only collapses it and updates the header
        /// label.
        /// </summary>
        private void OnTemplateClick(object sender, RoutedEventArgs e)
        {
            uxWorkspaceInfoExpander.IsExpanded = false;
            uxWorkspaceInfoExpander.Selected = CommonTx.WorkspaceContent_Button_Content_Workspace_Template;
            e.Handled = true;
        }

        private void OnPaperPagesClicked(object sender, RoutedEventArgs e)
        {
            uxWorkspaceInfoPanel.CurrentStep = uxPaperInbox;
            uxWorkspaceInfoExpander.Selected = CommonTx.ImportContent_Button_Content_PaperInbox;
            e.Handled = true;
        }

        /// <summary>
        /// Opens the paper inbox as a new floating sliding panel instead of switching steps. Every
        /// click adds another panel. Each PaperInbox shares this page's DroppedPages,
        /// PaperDocumentViewModel and SlidingPanels.
        /// </summary>
        private void OnSlidingGateShortcutClicked(object sender, RoutedEventArgs e)
        {
            PaperInbox paperInbox = new PaperInbox
            {
                DroppedPages = DroppedPages,
                PaperDocumentViewModel = PaperDocumentViewModel,
                SlidingPanels = SlidingPanels,
                Icon = IconSet.WePaper,
                Title = CommonTx.ImportContent_Title_Drag_drop_paper_notes_to_canvas,
                PreviousStepBackground = uxWorkspaceInfoExpander.Background,
                Foreground = Brushes.White,
                IsExpanded = true,
                Background = uxPaperInbox.Background
            };
            var delegateCommand = new DelegateCommand();
            FrameworkWindow main = Application.Current.MainWindow as FrameworkWindow;
            // The page's top-left corner in main-window coordinates; if the main window is not a
            // FrameworkWindow, the origin is used instead.
            Point posInWindow = main != null ? TransformToAncestor(main).Transform(new Point(0, 0)) : new Point(0, 0);
            var panel = new SlidingPanel
            {
                PanelContent = paperInbox,
                DesiredXOffset = posInWindow.X + ActualWidth + 10,
                HeaderBackground = uxWorkspaceInfoExpander.Background,
                Foreground = Brushes.White
            };
            delegateCommand.CanExecuteTargets += _ => true;
            // The lambda captures this specific panel, so closing removes exactly the panel that
            // owns the command.
            delegateCommand.ExecuteTargets += _ => SlidingPanels.Remove(panel);
            panel.OnSlidingPanelCloseCommand = delegateCommand;
            SlidingPanels.Add(panel);
            e.Handled = true;
        }

        private void OnInsightsClicked(object sender, RoutedEventArgs e)
        {
            uxWorkspaceInfoPanel.CurrentStep = uxWorkspaceInsights;
            uxWorkspaceInfoExpander.Selected = CommonTx.WorkspaceContent_Button_Content_Insights;
            e.Handled = true;
        }

        /// <summary>
        /// Copies the string stored in the copy button's Tag; a non-string Tag is ignored.
        /// Clipboard.SetText can throw when another process holds the clipboard, so the failure is
        /// only traced.
        /// </summary>
        private void OnCopyUrlClick(object sender, RoutedEventArgs e)
        {
            try
            {
                string url;
                if ((url = uxCopyUrlButton.Tag as string) != null)
                {
                    Clipboard.SetText(url);
                }
            }
            catch (Exception ex)
            {
                Trace.TraceWarning("Couldn't set clipboard contents", ex);
            }
            e.Handled = true;
        }

        /// <summary>
        /// The clicked visual's DataContext must be a FavoriteFile; clicks on anything else are
        /// left unhandled and bubble on.
        /// </summary>
        private void OnRecentWorkspacesClick(object sender, RoutedEventArgs e)
        {
            FrameworkElement originalSource;
            if ((originalSource = (e.OriginalSource as FrameworkElement)) == null)
            {
                return;
            }
            FavoriteFile favoriteFile;
            if ((favoriteFile = (originalSource.DataContext as FavoriteFile)) == null)
            {
                return;
            }
            RaiseFileSelected(favoriteFile.Path);
            e.Handled = true;
        }

        /// <summary>
        /// Listeners get only the file path; this page does not open the file itself.
        /// </summary>
        private void RaiseFileSelected(string filename)
        {
            FileSelected?.Invoke(this, new FileSelectedEventArgs(filename));
        }

        private void OnEmojiClick(object sender, RoutedEventArgs e)
        {
            uxWorkspaceInfoPanel.CurrentStep = uxReactions;
            uxWorkspaceInsights.Selected = CommonTx.WorkspaceContent_Insights_Button_Emoji;
            e.Handled = true;
        }

        /// <summary>
        /// Selects the insights step and labels it, then moves on to the reactions step and sets
        /// the insights header. This way the expander header and the insights header both show the
        /// right entry. The text and links shortcuts below follow the same two-stage order.
        /// </summary>
        private void OnEmojiShortcutClicked(object sender, RoutedEventArgs e)
        {
            uxWorkspaceInfoPanel.CurrentStep = uxWorkspaceInsights;
            uxWorkspaceInfoExpander.Selected = CommonTx.WorkspaceContent_Button_Content_Insights;
            uxWorkspaceInfoPanel.CurrentStep = uxReactions;
            uxWorkspaceInsights.Selected = CommonTx.WorkspaceContent_Insights_Button_Emoji;
            if (e != null)
            {
                e.Handled = true;
            }
        }

        private void OnTextClick(object sender, RoutedEventArgs e)
        {
            uxWorkspaceInfoPanel.CurrentStep = uxTextSearch;
            uxWorkspaceInsights.Selected = CommonTx.WorkspaceContent_Insights_Button_Text;
            e.Handled = true;
        }

        private void OnTextShortcutClicked(object sender, RoutedEventArgs e)
        {
            uxWorkspaceInfoPanel.CurrentStep = uxWorkspaceInsights;
            uxWorkspaceInfoExpander.Selected = CommonTx.WorkspaceContent_Button_Content_Insights;
            uxWorkspaceInfoPanel.CurrentStep = uxTextSearch;
            uxWorkspaceInsights.Selected = CommonTx.WorkspaceContent_Insights_Button_Text;
            e.Handled = true;
        }

        private void OnLinksClick(object sender, RoutedEventArgs e)
        {
            uxWorkspaceInfoPanel.CurrentStep = uxShowLinks;
            uxWorkspaceInsights.Selected = CommonTx.WorkspaceContent_Insights_Button_Links;
            e.Handled = true;
        }

        private void OnLinksShortcutClicked(object sender, RoutedEventArgs e)
        {
            uxWorkspaceInfoPanel.CurrentStep = uxWorkspaceInsights;
            uxWorkspaceInfoExpander.Selected = CommonTx.WorkspaceContent_Button_Content_Insights;
            uxWorkspaceInfoPanel.CurrentStep = uxShowLinks;
            uxWorkspaceInsights.Selected = CommonTx.WorkspaceContent_Insights_Button_Links;
            e.Handled = true;
        }

        /// <summary>
        /// Starts Windows Explorer with its /Select switch so the folder opens with the session
        /// file highlighted. A failure to start the process is traced and otherwise ignored.
        /// </summary>
        private void OnLocationCompleted(object sender, RoutedEventArgs e)
        {
            string arguments = $"/Select, \"{SessionViewModel.FileName}\"";
            ProcessStartInfo startInfo = new ProcessStartInfo("Explorer.exe", arguments);
            try
            {
                Process.Start(startInfo);
            }
            catch (Exception ex)
            {
                Trace.TraceWarning($"Failed to open {arguments} because of {ex}");
            }
            e.Handled = true;
        }

        /// <summary>
        /// Rebuilds the reaction groups from scratch. Items are cloned first, so the groups hold
        /// copies. Any item that is itself an ItemStack has its children grouped as well. Items
        /// inside each group are then ordered by how often they carry that group's reaction, and
        /// the groups by their Count, both descending.
        /// </summary>
        private void AnalyseReactions()
        {
            ReactionCollections.Clear();
            var items = GetContentItemsWithReactions().Select(item => (ContentItem)item.Clone());
            foreach (ContentItem item in items)
            {
                AddItemToAnalysis(item);
                if (item is ItemStack)
                {
                    foreach (ContentItem stackedItem in ((ItemStack)item).Stack)
                    {
                        AddItemToAnalysis(stackedItem);
                    }
                }
            }
            foreach (var reactionCollection in ReactionCollections)
            {
                // For example, if a group for one emoji holds item A with that emoji three times
                // and item B with it once, A is listed before B.
                reactionCollection.Items = new ObservableCollection<ContentItem>(reactionCollection.Items.OrderByDescending((ContentItem i) => i.Reactions.Count((ReactionObject r) => r.Content == reactionCollection.Reaction)));
            }
            ReactionCollections = new ObservableCollection<ReactionCollection>(ReactionCollections.OrderByDescending((ReactionCollection i) => i.Count));
        }

        /// <summary>
        /// Every item from GetContentItemsWithLinks is a ContentSourceItem, so the cast cannot
        /// fail. Items are sorted by Source using the default string comparer, and a new view
        /// replaces the old one, which also drops any earlier link filter.
        /// </summary>
        private void AnalyseLinks()
        {
            IEnumerable<ContentSourceItem> source = from ContentItem item in GetContentItemsWithLinks()
                                                    select (ContentSourceItem)item;
            LinkCollectionView = new ListCollectionView(source.OrderBy((ContentSourceItem item) => item.Source).ToList());
        }

        /// <summary>
        /// Adds the item once per distinct reaction, using ReactionObject's own equality for
        /// Distinct. A reaction group is created the first time its content string is seen.
        /// </summary>
        private void AddItemToAnalysis(ContentItem item)
        {
            foreach (ReactionObject reactionObject in item.Reactions.Distinct())
            {
                ReactionCollection reactionCollection = FindReactionFromEmoji(reactionObject.Content);
                if (reactionCollection == null)
                {
                    reactionCollection = new ReactionCollection
                    {
                        Reaction = reactionObject.Content
                    };
                    ReactionCollections.Add(reactionCollection);
                }
                reactionCollection.Items.Add(item);
            }
        }

        /// <summary>
        /// Linear lookup by exact, case-sensitive content match; returns null when no group exists
        /// yet.
        /// </summary>
        private ReactionCollection FindReactionFromEmoji(string content)
        {
            foreach (ReactionCollection reactionCollection in ReactionCollections)
            {
                if (reactionCollection.Reaction == content)
                {
                    return reactionCollection;
                }
            }
            return null;
        }

        /// <summary>
        /// Removes every reaction from every reacted item inside a single history batch, so one
        /// undo restores them all. Indices run from the end because RemoveAt shifts later entries
        /// down. The analysis is then rebuilt to show the now-empty state.
        /// </summary>
        private void OnClearAllReactionsButton_Click(object sender, RoutedEventArgs e)
        {
            HistoryManager.Instance.BeginBatch(UserContext.CurrentUser);
            foreach (ContentItem contentItem in GetContentItemsWithReactions())
            {
                for (int index = contentItem.Reactions.Count - 1; index >= 0; index--)
                {
                    contentItem.Reactions.RemoveAt(index);
                }
            }
            HistoryManager.Instance.EndBatch(UserContext.CurrentUser);
            AnalyseReactions();
        }

        /// <summary>
        /// Same batching and backward removal as clearing everything, but only reactions whose
        /// content equals the parameter are removed. With a null parameter, every reacted item is
        /// visited but no reaction matches, so nothing is removed.
        /// </summary>
        private void ExecuteClearReactions(CommandParameterObject obj)
        {
            string text = obj.ParameterObject as string;
            HistoryManager.Instance.BeginBatch(UserContext.CurrentUser);
            foreach (ContentItem contentItem in GetContentItemsWithReactions(text))
            {
                for (int index = contentItem.Reactions.Count - 1; index >= 0; index--)
                {
                    if (contentItem.Reactions[index].Content.Equals(text))
                    {
                        contentItem.Reactions.RemoveAt(index);
                    }
                }
            }
            HistoryManager.Instance.EndBatch(UserContext.CurrentUser);
            AnalyseReactions();
        }

        /// <summary>
        /// Starts dragging a single reacted item when a touch lands inside a
        /// ContentItemReactionView. Touches that fall within a CheckBox or Button are left alone,
        /// so those controls keep working. Touches are also ignored when the view has no
        /// DataContext and no enclosing expander is bound to a ReactionCollection.
        /// </summary>
        private void OnDragSourcePreviewTouchDown(object sender, TouchEventArgs e)
        {
            DependencyObject dependencyObject;
            if ((dependencyObject = (e.OriginalSource as DependencyObject)) == null)
            {
                return;
            }
            var reactionView = dependencyObject.GetFirstParent<ContentItemReactionView>();
            if (reactionView == null)
            {
                return;
            }
            CheckBox checkBox = dependencyObject.GetFirstParent<CheckBox>();
            Button button = dependencyObject.GetFirstParent<Button>();
            Expander expander = dependencyObject.GetFirstParent<Expander>();
            if (reactionView?.DataContext == null && (expander == null || !(expander.DataContext is ReactionCollection)) || (checkBox != null || button != null))
            {
                return;
            }
            if (reactionView != null)
            {
                DragDropContentItem(e, reactionView);
            }
        }

        /// <summary>
        /// Read-only sessions never start a drag. The drag visual is a fresh item viewer, shifted
        /// so it stays under the finger. Every touch already captured within the view joins the
        /// drag after the initiating touch.
        /// </summary>
        private void DragDropContentItem(TouchEventArgs e, ContentItemReactionView contentItemReactionView)
        {
            if (SessionViewModel.IsReadOnly)
            {
                return;
            }
            ContentControl contentControl = null;
            contentControl = Singleton<ViewerFactory>.Instance.CreateItemViewer(contentItemReactionView.DataContext as ContentItem, false, true);
            Point position = e.GetTouchPoint(contentItemReactionView).Position;
            // Offset of the touch from the view's centre: a 200×100 view touched at (150, 30)
            // gives (50, −20). It is applied only when GeoHelper.IsValid accepts both values.
            double offsetX = position.X - contentItemReactionView.ActualWidth / 2.0;
            double offsetY = position.Y - contentItemReactionView.ActualHeight / 2.0;
            if (GeoHelper.IsValid(offsetX) && GeoHelper.IsValid(offsetY))
            {
                contentControl.RenderTransform = new TranslateTransform(offsetX, offsetY);
            }
            List<InputDevice> devices = new List<InputDevice>
            {
                e.TouchDevice
            };
            devices.AddRange(from touch in contentItemReactionView.TouchesCapturedWithin
                             where touch != e.TouchDevice
                             select touch);
            ItemsControl itemsControl = ItemsControl.ItemsControlFromItemContainer(contentItemReactionView.GetFirstParent<ContentPresenter>());
            // The dropped payload is a clone with reactions cleared, semantic type Normal and
            // visibility forced on, so the drop creates a plain copy and the analysed item is left
            // unchanged.
            ContentItem clone = (ContentItem)((ContentItem)contentItemReactionView.DataContext).Clone();
            clone.Reactions.Clear();
            clone.SemanticType = SemanticTypes.Normal;
            clone.IsVisible = true;
            DataObject dataObject = new DataObject();
            dataObject.SetData(PinboardTransferObject.PinboardMIME, clone);
            SurfaceDragCursor surfaceDragCursor = SurfaceDragDrop.BeginDragDrop(itemsControl, contentItemReactionView, contentControl, dataObject, devices, DragDropEffects.Move);
            surfaceDragCursor.CanRotate = false;
            surfaceDragCursor.CanScale = false;
            e.Handled = true;
        }

        /// <summary>
        /// Drags a whole reaction group out as one ItemStack. It holds a scaled thumbnail of each
        /// item with an emoji label and count label above it, and a landmark text item showing the
        /// reaction as its parent marker. The drag visual is a snapshot of the expander painted
        /// through a VisualBrush. Read-only sessions and touches whose source is not bound to a
        /// ReactionCollection inside an Expander do nothing.
        /// </summary>
        private void OnExpanderDragSource_TouchDown(object sender, TouchEventArgs e)
        {
            ReactionCollection reactionCollection;
            if (SessionViewModel.IsReadOnly)
            {
                return;
            }
            FrameworkElement frameworkElement;
            if ((frameworkElement = (e.Source as FrameworkElement)) != null && (reactionCollection = (frameworkElement.DataContext as ReactionCollection)) != null && frameworkElement.FindParent<Expander>() is Expander expander)
            {
                Border dragVisual = new Border
                {
                    Width = expander.ActualWidth,
                    Height = expander.ActualHeight,
                    Background = new VisualBrush(expander)
                };
                List<InputDevice> devices = new List<InputDevice>
                {
                    e.TouchDevice
                };
                devices.AddRange(from touch in frameworkElement.TouchesCapturedWithin
                                 where touch != e.TouchDevice
                                 select touch);
                ItemStack itemStack = new ItemStack
                {
                    ColorID = 10
                };
                int index = 0;
                Size thumbnailSize = new Size(80.0, 80.0);
                Thickness padding = TextItem.Padding;
                // The emoji label's box is the measured glyph at 14 plus TextItem padding on both
                // sides, so the label is large enough for the padded text.
                Size emojiSize = EmojiFont.Measure(reactionCollection.Reaction, 14.0);
                emojiSize.Width += padding.Left + padding.Right;
                emojiSize.Height += padding.Top + padding.Bottom;
                foreach (ContentItem item in reactionCollection.Items)
                {
                    ContentItem thumbnail = (ContentItem)item.Clone();
                    // Each thumbnail gets a new GUID, so dropped copies cannot collide with the
                    // items they were cloned from.
                    thumbnail.UpdateGUID();
                    // Lays thumbnails out in rows of three, with cells 130 wide (80 + 50) and 180
                    // tall (80 + 100); index 4 lands in column 1, row 1, at (130, 180).
                    thumbnail.Position = new Point(index % 3 * (thumbnailSize.Width + 50.0), (index / 3) * (thumbnailSize.Height + 100.0));
                    // Fits the item inside an 80×80 box while keeping its aspect ratio: a 160×40
                    // item gets min(0.5, 2) = 0.5.
                    thumbnail.ScaleFactor = Math.Min(thumbnailSize.Width / thumbnail.Width, thumbnailSize.Height / thumbnail.Height);
                    thumbnail.Reactions.Clear();
                    thumbnail.SemanticType = SemanticTypes.Normal;
                    thumbnail.OverrideGroupStyle = true;
                    thumbnail.IsVisible = true;
                    itemStack.Stack.Add(thumbnail);
                    // The count shows how many times this item carries the group's reaction, not
                    // how many reactions it has in total.
                    TextItem countLabel = new TextItem(item.Reactions.Count((ReactionObject r) => r.Content == reactionCollection.Reaction).ToString(), "Segoe UI", 14.0, -1.0, -1.0, null, 0.0);
                    TextItem emojiLabel = new TextItem(reactionCollection.Reaction, ImportEmoji.IconFontFamily, 14.0, emojiSize.Width, emojiSize.Height, null, 0.0);
                    double labelWidth = countLabel.ItemBounds.Width + emojiLabel.ItemBounds.Width + 8.0;
                    // The label row is centred horizontally over the thumbnail's bounds. Its top
                    // sits above the thumbnail by half the 80 height, the taller label's height
                    // and an 8 margin. The rectangle's height is zero because only its edges are
                    // used below.
                    Rect labelBounds = new Rect(thumbnail.ItemBounds.X + (thumbnail.ItemBounds.Width - labelWidth) / 2.0, thumbnail.Position.Y - thumbnailSize.Height / 2.0 - Math.Max(countLabel.ItemBounds.Height, emojiLabel.ItemBounds.Height) - 8.0, labelWidth, 0.0);
                    // Each position is an edge plus half the label's size, so the two labels are
                    // placed by their centres: emoji at the row's left end, count at its right
                    // end.
                    emojiLabel.Position = new Point(labelBounds.Left + emojiLabel.ItemBounds.Width / 2.0, labelBounds.Top - emojiLabel.ItemBounds.Height / 2.0);
                    countLabel.Position = new Point(labelBounds.Right - countLabel.ItemBounds.Width / 2.0, labelBounds.Top - countLabel.ItemBounds.Height / 2.0);
                    itemStack.Stack.Add(emojiLabel);
                    itemStack.Stack.Add(countLabel);
                    index++;
                }
                Size landmarkSize = EmojiFont.Measure(reactionCollection.Reaction, ImportIcon.FontSize);
                landmarkSize.Width += padding.Left + padding.Right;
                landmarkSize.Height += padding.Top + padding.Bottom;
                // The landmark uses the larger ImportIcon font size and is tagged Landmark with
                // the stack as Parent, so it travels as the group's heading.
                TextItem landmark = new TextItem(reactionCollection.Reaction, ImportEmoji.IconFontFamily, ImportIcon.FontSize, landmarkSize.Width, landmarkSize.Height, null, 0.0)
                {
                    SemanticType = SemanticTypes.Landmark,
                    Parent = itemStack
                };
                DataObject dataObject = new DataObject();
                PinboardContentObject pinboardContentObject = new PinboardContentObject();
                AbstractElement landmarkElement = Singleton<AbstractElementFactory>.Instance.CreateElement(landmark, new Point(0.0, 0.0));
                AbstractElement stackElement = Singleton<AbstractElementFactory>.Instance.CreateElement(itemStack, new Point(0.0, 0.0));
                // The ParentId link between the two created elements keeps the stack and its
                // landmark together in the transfer payload.
                landmarkElement.ParentId = stackElement.Guid;
                pinboardContentObject.Content.Add(landmarkElement);
                pinboardContentObject.Content.Add(stackElement);
                // Wraps the content in a transfer object carrying this device's UID and a source
                // label, stored under the Pinboard MIME type that drop targets look for.
                PinboardTransferObject data = new PinboardTransferObject(UserContext.CurrentDeviceUID.ToString(), "Pinboard")
                {
                    Object = pinboardContentObject
                };
                dataObject.SetData(PinboardTransferObject.PinboardMIME, data);
                SurfaceDragCursor surfaceDragCursor = SurfaceDragDrop.BeginDragDrop(this, frameworkElement, dragVisual, dataObject, devices, DragDropEffects.Move);
                surfaceDragCursor.CanRotate = false;
                surfaceDragCursor.CanScale = false;
                e.Handled = true;
            }
        }

        /// <summary>
        /// Collects the items that have reactions, going one level into each ItemStack. A stack is
        /// replaced by its reacted children and is never returned itself. With containedReaction
        /// given, only items holding a reaction with exactly that content are kept; otherwise any
        /// item with at least one reaction counts. The result is a new list, so callers may change
        /// reactions while iterating it.
        /// </summary>
        private IEnumerable<ContentItem> GetContentItemsWithReactions(string containedReaction = null)
        {
            return ViewModelManager.Instance.ActiveDataModel.Items.Aggregate(new List<ContentItem>(), delegate (List<ContentItem> acc, ContentItem item)
              {
                  if (item is ItemStack itemStack)
                  {
                      foreach (ContentItem contentItem in itemStack.Stack)
                      {
                          if (containedReaction != null
                              ? contentItem.Reactions.Any((ReactionObject reaction) => reaction.Content.Equals(containedReaction))
                              : contentItem.Reactions.Count > 0)
                          {
                              acc.Add(contentItem);
                          }
                      }
                  }
                  else if (containedReaction != null
                      ? item.Reactions.Any((ReactionObject reaction) => reaction.Content.Equals(containedReaction))
                      : item.Reactions.Count > 0)
                  {
                      acc.Add(item);
                  }
                  return acc;
              });
        }

        /// <summary>
        /// Collects ContentSourceItems at top level and inside stacks. Without a search term, an
        /// item needs a non-empty Source. With one, Source must equal it exactly and
        /// case-sensitively. Other item types are skipped.
        /// </summary>
        private IEnumerable<ContentItem> GetContentItemsWithLinks(string searchTerm = null)
        {
            return ViewModelManager.Instance.ActiveDataModel.Items.Aggregate(new List<ContentItem>(), delegate (List<ContentItem> acc, ContentItem item)
            {
                ItemStack itemStack;
                ContentSourceItem contentSourceItem;

                // Check if the item is an ItemStack
                if ((itemStack = item as ItemStack) != null)
                {
                    // Iterate over each item in the stack
                    foreach (ContentSourceItem cs in itemStack.Stack.OfType<ContentSourceItem>())
                    {
                        if (searchTerm != null && cs.Source.Equals(searchTerm))
                        {
                            acc.Add(cs);
                        }
                        else if (searchTerm == null && !string.IsNullOrEmpty(cs.Source))
                        {
                            acc.Add(cs);
                        }
                    }
                }
                else if ((contentSourceItem = item as ContentSourceItem) != null)
                {
                    if (searchTerm != null && contentSourceItem.Source.Equals(searchTerm))
                    {
                        acc.Add(contentSourceItem);
                    }
                    else if (searchTerm == null && !string.IsNullOrEmpty(contentSourceItem.Source))
                    {
                        acc.Add(contentSourceItem);
                    }
                }

                return acc;
            });
        }

        /// <summary>
        /// Filters the current link view by a case-insensitive substring of Source. An empty or
        /// missing search text restores the accept-all filter instead of removing the filter.
        /// </summary>
        private void OnSearchLinks(CommandParameterObject obj)
        {
            ListCollectionView listCollectionView = (ListCollectionView)LinkCollectionView;
            string searchText = obj.ParameterObject as string;
            if (string.IsNullOrEmpty(searchText))
            {
                listCollectionView.Filter = (object _) => true;
                return;
            }
            listCollectionView.Filter = delegate (object x)
            {
                ContentSourceItem contentSourceItem = (ContentSourceItem)x;
                return contentSourceItem.Source.ToLower().Contains(searchText.ToLower());
            };
        }

        /// <summary>
        /// Opens only absolute http or https URIs through Process.Start, which hands them to the
        /// shell's default handler. Any other scheme or malformed source is traced and skipped. The
        /// event is marked handled first, so early returns still stop bubbling.
        /// </summary>
        private void OnLinkItemFollowLinkClicked(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            FrameworkElement frameworkElement;
            ContentSourceItem cs;
            if ((frameworkElement = (sender as FrameworkElement)) == null || (cs = (frameworkElement.DataContext as ContentSourceItem)) == null)
            {
                return;
            }
            try
            {
                Uri linkUri;
                if (!Uri.TryCreate(cs.Source, UriKind.Absolute, out linkUri)
                    || (linkUri.Scheme != Uri.UriSchemeHttp && linkUri.Scheme != Uri.UriSchemeHttps))
                {
                    Trace.TraceWarning($"Failed to open {cs.Source} because it is not a web link");
                    return;
                }
                Process.Start(linkUri.AbsoluteUri);
            }
            catch (Exception ex)
            {
                Trace.TraceWarning($"Failed to open {cs.Source} because of {ex}");
            }
        }

        /// <summary>
        /// Copies the link's Source as-is; a null Source copies nothing, and clipboard failures are
        /// only traced.
        /// </summary>
        private void OnLinkItemCopyClicked(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            FrameworkElement frameworkElement;
            ContentSourceItem cs;
            if ((frameworkElement = (sender as FrameworkElement)) == null || (cs = (frameworkElement.DataContext as ContentSourceItem)) == null)
            {
                return;
            }
            try
            {
                string url;
                if ((url = cs.Source) != null)
                {
                    Clipboard.SetText(url);
                }
            }
            catch (Exception ex)
            {
                Trace.TraceWarning("Couldn't set clipboard contents", ex);
            }
        }

        private bool OnCanSearchText(CommandParameterObject arg)
        {
            return !string.IsNullOrEmpty(arg.ParameterObject as string);
        }

        /// <summary>
        /// Searches text items by a case-insensitive substring and ink items by recognising their
        /// strokes, one level into stacks. Because this is async void, the loading circle is shown
        /// first and hidden in finally, even if recognition throws. Matches are cloned, and one
        /// TextSearchResult with the lowercased term is published at the end.
        /// </summary>
        private async void OnSearchText(CommandParameterObject obj)
        {
            try
            {
                uxTextSearchLoadingCircle.Visibility = Visibility.Visible;
                string searchTerm = ((string)obj.ParameterObject).ToLower();
                List<ContentItem> searchResults = new List<ContentItem>();
                TextSearchResults.Clear();
                // ToList takes a snapshot of the top-level items, so changes to the model during
                // the awaits below cannot break this enumeration.
                foreach (ContentItem item in ViewModelManager.Instance.ActiveDataModel.Items.ToList())
                {
                    ItemStack itemStack;
                    if ((itemStack = item as ItemStack) != null)
                    {
                        foreach (ContentItem contentItem in itemStack.Stack)
                        {
                            TextItem stackedTextItem;
                            if ((stackedTextItem = contentItem as TextItem) != null && stackedTextItem.Text.ToLower().Contains(searchTerm))
                            {
                                searchResults.Add((TextItem)contentItem.Clone());
                                // A text item that matched is never also treated as ink, so each
                                // stacked item is added at most once.
                                continue;
                            }
                            InkItem stackedInkItem;
                            if ((stackedInkItem = (contentItem as InkItem)) != null)
                            {
                                string stackedText;
                                // Strokes are recognised with the item's rotation applied, so
                                // rotated handwriting is read in its drawn orientation; a null
                                // result counts as no match.
                                stackedText = await stackedInkItem.StrokeCollection.ToTextAsync(new RotateTransform(stackedInkItem.Rotation));
                                if (stackedText != null && stackedText.ToLower().Contains(searchTerm))
                                {
                                    searchResults.Add((InkItem)stackedInkItem.Clone());
                                }
                            }
                        }
                        continue;
                    }
                    TextItem textItem;
                    if ((textItem = (item as TextItem)) != null && textItem.Text.ToLower().Contains(searchTerm))
                    {
                        searchResults.Add((TextItem)item.Clone());
                        continue;
                    }
                    InkItem inkItem;
                    if ((inkItem = (item as InkItem)) != null)
                    {
                        string text;
                        text = await inkItem.StrokeCollection.ToTextAsync(new RotateTransform(inkItem.Rotation));
                        if (text != null && text.ToLower().Contains(searchTerm))
                        {
                            searchResults.Add((InkItem)inkItem.Clone());
                        }
                    }
                }
                TextSearchResult textSearchResult = new TextSearchResult(searchTerm, searchResults);
                TextSearchResults.Add(textSearchResult);
            }
            finally
            {
                uxTextSearchLoadingCircle.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Confirming input hides the keyboard and scrolls results back to the start; the search
        /// itself is run by the bound command.
        /// </summary>
        private void OnTextSearchKeyboardTextBoxConfirmed(object sender, RoutedEventArgs e)
        {
            uxTextSearchKeyboardTextBox.CollapseKeyboard(true);
            uxTextSearchScrollViewer.ScrollToHome();
        }

        private void OnLinkSearchKeyboardTextBoxConfirmed(object sender, RoutedEventArgs e)
        {
            uxShowLinkSearchKeyboardTextBox.CollapseKeyboard(true);
            uxShowLinksScrollViewer.ScrollToHome();
        }

        private void OnNavigateToEmojiClicked(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Focuses the inner text box whenever a search keyboard box expands, so typing goes
        /// straight into it.
        /// </summary>
        private void SearchKeyboardTextBoxExpanded(object sender, RoutedEventArgs routedEventArgs)
        {
            if (sender is KeyboardTextBox keyboardTextBox)
            {
                keyboardTextBox.FocusTextBox(true, true);
            }
        }

        /// <summary>
        /// Marks drops on the import area as handled, so they stop there instead of bubbling to
        /// parent elements.
        /// </summary>
        private void OnDropOnImportContent(object sender, SurfaceDragDropEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// One search run's outcome: the lowercased term and the cloned items that matched it.
        /// </summary>
        public class TextSearchResult
        {
            public TextSearchResult(string searchTerm, List<ContentItem> foundItems)
            {
                SearchTerm = searchTerm;
                FoundItems = foundItems;
            }

            public string SearchTerm { get; set; }

            public List<ContentItem> FoundItems { get; set; } = new List<ContentItem>();
        }
    }
}
