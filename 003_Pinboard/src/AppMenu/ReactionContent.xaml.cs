/*
 * Groups the reactions on the active board's items by reaction content and lets users clear them
 * or drag them out. Each activation, and each clear, rebuilds ReactionCollections from clones of
 * the items GetContentItemsWithReactions finds. It keeps one group per reaction content, sorts
 * items by how often they carry it, and sorts groups by Count. Clearing edits the live model items
 * inside a HistoryManager batch and then rebuilds. Touches can drag out one cloned item stripped
 * of reactions, or a whole group as a new ItemStack with per-item emoji and count labels plus a
 * landmark emoji.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using InputFramework.MultiUserControls;
using InputFramework.MultiUserControls.Controls;
using InputFramework.MultiUserControls.Controls.AppMenu;
using InputFramework.MultiUserControls.Utilities;
using InputFramework.WPFDevices;
using InterchangeFormat.Common;
using InterchangeFormat.Pinboard;
using Pinboard.AppMenu.Utilities;
using InputFramework.MultiUserControls.Controls.AppMenu.AppMenuDefaultPages;
using Pinboard.DataModel;
using Pinboard.Undo;
using Microsoft.Surface.Presentation;
using static Pinboard.Utilities.ClipboardExporter;
using Pinboard.View.Viewer;
using PixelLab.Common;
using CheckBox = InputFramework.MultiUserControls.Controls.CheckBox;
using Expander = InputFramework.MultiUserControls.Controls.Expander;

namespace Pinboard.AppMenu
{
    /// <summary>
    /// Interaction logic for ReactionContent.xaml
    /// </summary>
    public partial class ReactionContent : AppMenuContentPage
    {
        public static readonly DependencyProperty ReactionCollectionsProperty = DependencyProperty.Register(
            "ReactionCollections",
            typeof(ObservableCollection<ReactionCollection>),
            typeof(ReactionContent),
            new PropertyMetadata(new ObservableCollection<ReactionCollection>()));
        
        public static readonly DependencyProperty AddReactionsProperty = DependencyProperty.Register(
            "AddReactions",
            typeof(ICommand),
            typeof(ReactionContent));

        public DelegateCommand ClearReactions { get; } = new DelegateCommand();

        /// <summary>
        /// Each activation rebuilds the analysis, so the page matches the model's current reactions
        /// whenever it is shown.
        /// </summary>
        public ReactionContent()
        {
            Activating += (_, __) => OnActivating();

            // ClearReactions can always execute; its parameter selects which reaction content
            // ExecuteClearReactions removes.
            ClearReactions.CanExecuteTargets += parameterObject => true;
            ClearReactions.ExecuteTargets += ExecuteClearReactions;

            InitializeComponent();
        }

        public ObservableCollection<ReactionCollection> ReactionCollections
        {
            get { return (ObservableCollection<ReactionCollection>)GetValue(ReactionCollectionsProperty); }
            set { SetValue(ReactionCollectionsProperty, value); }   
        }

        public ICommand AddReactions
        {
            get { return (ICommand) GetValue(AddReactionsProperty); }
            set { SetValue(AddReactionsProperty, value); }
        }

        private void OnActivating()
        {
            AnalyseReactions();
        }

        /// <summary>
        /// Clears and refills the groups first; both sorts at the end need every item added,
        /// because the orders depend on complete counts.
        /// </summary>
        private void AnalyseReactions()
        {
            ReactionCollections.Clear();
            
            // An item is removed from the data model if the item is dragged into the UI
            // This cloning hack does not remove the item from the data model, only the clone is dragged away.
            var contentItems = GetContentItemsWithReactions().Select(item => item.Clone()).Cast<ContentItem>();
            
            // Each item, and each member of an item that is itself a stack, joins every group that
            // its reactions name.
            foreach (ContentItem contentItem in contentItems)
            {
                AddItemToAnalysis(contentItem);
                if (contentItem is ItemStack)
                {
                    foreach (var item in ((ItemStack)contentItem).Stack)
                    {
                        AddItemToAnalysis(item);
                    }
                }
            }

            // Within a group, items with more copies of that reaction come first; e.g. an item
            // carrying it three times sorts before one carrying it once.
            foreach (var reactionCollection in ReactionCollections)
            {
                reactionCollection.Items = new ObservableCollection<ContentItem>(
                    reactionCollection.Items.OrderByDescending(i => i.Reactions.Count(r => r.Content == reactionCollection.Reaction))
                );
            }
            // A new sorted collection is assigned rather than reordered in place, so bindings to
            // ReactionCollections receive the new instance, which the next Clear() empties.
            ReactionCollections = new ObservableCollection<ReactionCollection>(ReactionCollections.OrderByDescending(i => i.Count));
        }

        /// <summary>
        /// Looks up the group for each distinct reaction by content and creates it the first time,
        /// so groups sit in first-seen order until the final sort.
        /// </summary>
        private void AddItemToAnalysis(ContentItem item)
        {
            foreach (ReactionObject reaction in item.Reactions.Distinct())
            {
                ReactionCollection collection = FindReactionFromEmoji(reaction.Content);
                if (collection == null)
                {
                    collection = new ReactionCollection();
                    collection.Reaction = reaction.Content;
                    ReactionCollections.Add(collection);
                }
                collection.Items.Add(item);
            }
        }
           
        /// <summary>
        /// Linear search by exact string match on Reaction; null means no group exists yet, which
        /// tells AddItemToAnalysis to create one.
        /// </summary>
        private ReactionCollection FindReactionFromEmoji(string content)
        {
            foreach (var reactionCollection in ReactionCollections)
            {
                if (reactionCollection.Reaction == content)
                {
                    return reactionCollection;
                }
            }
            return null;
        }

        /// <summary>
        /// Works on the live model items, not the analysis clones, so removals reach the board; one
        /// batch for the current user wraps all of them before the page is rebuilt.
        /// </summary>
        private void OnClearAllReactionsButton_Click(object sender, RoutedEventArgs e)
        {
            HistoryManager.Instance.BeginBatch(UserContext.CurrentUser);
            foreach (var item in GetContentItemsWithReactions())
            {
                // Remove reactions in reverse order to avoid index issues
                for (int i = item.Reactions.Count - 1; i >= 0; i--)
                {
                    item.Reactions.RemoveAt(i);
                }
            }
            HistoryManager.Instance.EndBatch(UserContext.CurrentUser);

            AnalyseReactions();
        }
        
        /// <summary>
        /// Removes only reactions whose content equals the command parameter. A null or non-string
        /// parameter becomes null, so every item with reactions is visited but string.Equals(null)
        /// never matches and nothing is removed.
        /// </summary>
        private void ExecuteClearReactions(CommandParameterObject obj)
        {
            string reactionContent = obj.ParameterObject as string;
            HistoryManager.Instance.BeginBatch(UserContext.CurrentUser);
            foreach (var item in GetContentItemsWithReactions(reactionContent))
            {
                // Remove reactions in reverse order to avoid index issues
                for (int i = item.Reactions.Count - 1; i >= 0; i--)
                {
                    if (item.Reactions[i].Content.Equals(reactionContent))
                    {
                        item.Reactions.RemoveAt(i);
                    }
                }
            }
            HistoryManager.Instance.EndBatch(UserContext.CurrentUser);

            AnalyseReactions();
        }
            
        /// <summary>
        /// A drag starts only for a touch inside a ContentItemReactionView with a DataContext and
        /// outside any CheckBox; expander touches bound to a ReactionCollection pass the check but
        /// start nothing here.
        /// </summary>
        private void OnDragSourcePreviewTouchDown(object sender, TouchEventArgs e)
        {
            if (!(e.OriginalSource is FrameworkElement source))
            {
                return;
            }

            // Find if this is a content item source
            var contentItemReactionView = VisualHelper.GetFirstParent<ContentItemReactionView>(source);

            // Touches on a checkbox do not start a drag
            var checkbox = VisualHelper.GetFirstParent<CheckBox>(source);
            var expander = VisualHelper.GetFirstParent<Expander>(source);

            if ((contentItemReactionView?.DataContext == null &&
                (expander == null || !(expander.DataContext is ReactionCollection)))
                || (checkbox != null))
            {
                return;
            }

            if (contentItemReactionView != null)
            {
                DragDropContentItem(e, contentItemReactionView);
            }
        }

        /// <summary>
        /// Drags a copy of one item: the viewer is centred on the touch and the payload is a clone
        /// without reactions, so the original stays in the model.
        /// </summary>
        private void DragDropContentItem(TouchEventArgs e, ContentItemReactionView importedItem)
        {
            ContentControl viewer = null;
            viewer = Singleton<ViewerFactory>.Instance.CreateItemViewer(importedItem.DataContext as ContentItem, false, true);

            // Place the dragging icon at the position of the original item
            var startingPoint = e.GetTouchPoint(importedItem).Position;
            // Shifts the viewer by half the item's size so its centre sits under the finger; e.g.
            // a touch at (60, 40) on a 100 by 50 item gives (10, 15).
            double startX = startingPoint.X - importedItem.ActualWidth / 2;
            double startY = startingPoint.Y - importedItem.ActualHeight / 2;

            if (startX.IsValid() && startY.IsValid())
            {
                viewer.RenderTransform = new TranslateTransform(startX, startY);
            }

            // The touch that started the drag goes first, followed by any other touches captured
            // within the item, so all of them drive the drag cursor.
            var devices = new List<InputDevice>() {e.TouchDevice};
            devices.AddRange(importedItem.TouchesCapturedWithin.Where(touch => touch != e.TouchDevice));

            var presenter = ItemsControl.ItemsControlFromItemContainer(VisualHelper.GetFirstParent<ContentPresenter>(importedItem));

            var item = (ContentItem)((ContentItem) importedItem.DataContext).Clone();
            
            // Clear all reactions such that the cloned item will not be shown as semi gray / shaken in the UI
            item.Reactions.Clear();
            item.SemanticType = SemanticTypes.Normal;
            
            DataObject data = new DataObject();
            // Unlike the group drag, the bare ContentItem is stored under the pinboard MIME key,
            // not wrapped in a PinboardTransferObject.
            data.SetData(PinboardTransferObject.PinboardMIME, item);

            var cursor = SurfaceDragDrop.BeginDragDrop(
                presenter, importedItem, viewer, data, devices, DragDropEffects.Move);
            // Rotation and scaling of the drag cursor are disabled, and marking the touch handled
            // keeps it from reaching other handlers.
            cursor.CanRotate = false;
            cursor.CanScale = false;
            e.Handled = true;
        }

        /// <summary>
        /// Drags a reaction group out as a new ItemStack; the visual is a same-sized snapshot of
        /// the expander, and the payload holds the stack plus a landmark emoji linked to it.
        /// </summary>
        private void OnExpanderDragSource_TouchDown(object sender, TouchEventArgs e)
        {
            var source = e.Source as FrameworkElement;
            var reactionCollection = source?.DataContext as ReactionCollection;

            if (reactionCollection == null)
            {
                return;
            }

            //Get the expander whichs holds the content items in it
            var expander = source.FindParent<Expander>();

            if (expander == null)
            {
                return;
            }

            var viewer = new Border
            {
                Width = expander.ActualWidth,
                Height = expander.ActualHeight,
                Background = new VisualBrush(expander)
            };

            var devices = new List<InputDevice>() {e.TouchDevice};
            devices.AddRange(source.TouchesCapturedWithin.Where(touch => touch != e.TouchDevice));

            // Create a stack
            var itemStack = new ItemStack
            {
                ColorID = 10,
            };
            
            int count = 0;
            // Each item is fitted into an 80 by 80 box in a three-column grid, with column pitch
            // width plus 50 and row pitch height plus 100, leaving room above each item for its
            // label.
            var resizeResult = new Size(80, 80);

            // Measure the desired width and height of the emoji in the item stack
            Size measuredEmojiSize = EmojiFont.Measure(reactionCollection.Reaction, 14);
            // The label size is the glyph measured at size 14 plus TextItem padding on both sides,
            // computed once because it is the same for every item.
            measuredEmojiSize.Width += TextItem.Padding.Left + TextItem.Padding.Right;
            measuredEmojiSize.Height += TextItem.Padding.Top + TextItem.Padding.Bottom;
            
            foreach (var item in reactionCollection.Items)
            {
                var clone = (ContentItem)item.Clone();
                clone.UpdateGUID();
                // Grid position from the running count: e.g. count 4 gives column 1, row 1, so the
                // position is (130, 180).
                clone.Position = new Point(count % 3 * (resizeResult.Width + 50),
                    count / 3 * (resizeResult.Height + 100));
                clone.ScaleFactor = clone.Bounds.GetUniformScaleToFitFactor(resizeResult);
                clone.Reactions.Clear();
                
                // Set everything as a normal item, no landmarks or otherwise manipulated
                clone.SemanticType = SemanticTypes.Normal;
                clone.OverrideGroupStyle = true;
                itemStack.Stack.Add(clone);
                
                // Create a TextItem to render number of reactions
                TextItem reactionCountText = new TextItem(item.Reactions.Count(r => r.Content == reactionCollection.Reaction).ToString());
                
                // Create a TextItem to render the emoji in the stack
                TextItem emojiElement = new TextItem(reactionCollection.Reaction, AppMenuImportPage.ImportEmoji.IconFontFamily, 14, measuredEmojiSize.Width, measuredEmojiSize.Height);
                
                // Create a bounding rectangle in which to render the emoji, create a square above the contentItem
                double width = reactionCountText.ItemBounds.Width + emojiElement.ItemBounds.Width + 8;
                // The label row is centred over the clone and placed above it: its top is the
                // clone's Y minus half the 80 box, minus the taller label, minus an 8 gap. Its
                // width is both labels plus 8, e.g. 20 + 30 + 8 = 58. The count reads the original
                // item because the clone's reactions were cleared.
                var boundingRect = new Rect(
                    clone.ItemBounds.X + (clone.ItemBounds.Width - width) / 2,
                    clone.Position.Y - (resizeResult.Height / 2d) - Math.Max(reactionCountText.ItemBounds.Height,emojiElement.ItemBounds.Height) - 8,
                    width,
                    0);

                // Calculate the position where the emoji should be
                emojiElement.Position = new Point(boundingRect.Left + (emojiElement.ItemBounds.Width / 2d),
                    boundingRect.Top - emojiElement.ItemBounds.Height / 2);
                
                // Calculate the position where the count of the number of reactions should should be
                reactionCountText.Position = new Point(boundingRect.Right - reactionCountText.ItemBounds.Width / 2d,
                    boundingRect.Top - reactionCountText.ItemBounds.Height / 2);
                
                // Both labels are added after their clone, so the stack holds three entries per
                // grouped item.
                itemStack.Stack.Add(emojiElement);
                itemStack.Stack.Add(reactionCountText);
                
                count++;
            }

            // Create the emoji TextItem shown as landmark of the item stack
            
            Size measuredEmojiSize2 = EmojiFont.Measure(reactionCollection.Reaction, AppMenuImportPage.ImportIcon.FontSize);
            // Measured like the per-item labels but at the import icon's font size, because this
            // emoji stands for the whole stack as its landmark.
            measuredEmojiSize2.Width += TextItem.Padding.Left + TextItem.Padding.Right;
            measuredEmojiSize2.Height += TextItem.Padding.Top + TextItem.Padding.Bottom;
            
            TextItem textItem = new TextItem(reactionCollection.Reaction, AppMenuImportPage.ImportEmoji.IconFontFamily, AppMenuImportPage.ImportIcon.FontSize, measuredEmojiSize2.Width, measuredEmojiSize2.Height);
            textItem.SemanticType = SemanticTypes.Landmark;
            textItem.Parent = itemStack;
            
            //-------- Create the DataObject containing the itemstack and the emojitextItem to be shown in the PasteBin.
            var data = new DataObject();

            var obj = new PinboardContentObject();

            var textElement = Singleton<AbstractElementFactory>.Instance.CreateElement(textItem, new Point(0, 0));
            var itemStackElement = Singleton<AbstractElementFactory>.Instance.CreateElement(itemStack, new Point(0, 0));
            // Links the landmark element to the stack element by Guid, since both elements are
            // created separately at the origin.
            textElement.ParentId = itemStackElement.Guid;

            obj.Content.Add(textElement);
            obj.Content.Add(itemStackElement);

            // The transfer object is tagged with the current device's UID and the name "Pinboard"
            // and carries both elements under the pinboard MIME key.
            var clipboardObject = new PinboardTransferObject(UserContext.CurrentDeviceUID.ToString(),
                "Pinboard")
            { Object = obj };

            data.SetData(PinboardTransferObject.PinboardMIME, clipboardObject);

            //-------- Drag and drop the itemstack and emoji
            var cursor = SurfaceDragDrop.BeginDragDrop(
                this, source, viewer, data, devices, DragDropEffects.Move);
            // Here the page itself is the drag source, while the single-item drag uses the owning
            // ItemsControl.
            cursor.CanRotate = false;
            cursor.CanScale = false;

            e.Handled = true;
        }

        /// <summary>
        /// Collects live model items with reactions, flattening top-level stacks one level: members
        /// are tested, the stack itself never is. With containedReaction null any reaction
        /// qualifies; otherwise an item needs a reaction whose Content equals it.
        /// </summary>
        private IEnumerable<ContentItem> GetContentItemsWithReactions(string containedReaction = null)
        {
            // Aggregate threads one list through all top-level items and returns it, so callers
            // get a filled list rather than a lazy query.
            return ViewModelManager.Instance.ActiveDataModel.Items.Aggregate(new List<ContentItem>(), (acc, item) =>
            {
                if (item is ItemStack stack)
                {
                    foreach (var i in stack.Stack)
                    {
                        if (containedReaction != null)
                        {
                            if (i.Reactions.Any(reaction => reaction.Content.Equals(containedReaction)))
                            {
                                acc.Add(i);
                            }
                        }
                        else if (containedReaction == null)
                        {
                            if (i.Reactions.Count > 0)
                            {
                                acc.Add(i);
                            }
                        }
                    }
                }
                else
                {
                    if (containedReaction != null)
                    {
                        if (item.Reactions.Any(reaction => reaction.Content.Equals(containedReaction)))
                        {
                            acc.Add(item);
                        }
                    }
                    else if (containedReaction == null)
                    {
                        if (item.Reactions.Count > 0)
                        {
                            acc.Add(item);
                        }
                    }
                }

                return acc;
            });
        }
    }
}
