/*
 * Lists the pages of a paper document that are not yet on the board as buttons in a scrolling wrap
 * panel, and lets each one be dragged off as a copy. Setting DroppedPages or
 * PaperDocumentViewModel moves the collection-change subscriptions from the old value to the new
 * one and rebuilds the list. Later changes to either collection rebuild it again through the
 * dispatcher. A page whose id is added to DroppedPages is therefore gone after the next rebuild.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using InputFramework.MultiUserControls.Controls;
using InputFramework.MultiUserControls.Controls.SlidingPanel;
using Microsoft.Surface.Presentation;
using Paper.ViewModel;

namespace AppMenuImportPage.Controls
{
    /// <summary>
    /// A wizard step listing the paper pages of the paper document that are not yet on the board (their ids
    /// are in DroppedPages once dropped); a page is dragged onto the board in the paper page format.
    /// </summary>
    public class PaperInbox : WizardExpander
    {
        /// <summary>
        /// Receivers look for a dragged page's model under this format name.
        /// </summary>
        public const string PaperPageDataFormat = "x-app/NativePaperModel";

        public static readonly DependencyProperty DroppedPagesProperty = DependencyProperty.Register(
            nameof(DroppedPages), typeof(ObservableCollection<Guid>), typeof(PaperInbox), new PropertyMetadata(null, OnSourcesChanged));

        public static readonly DependencyProperty PaperDocumentViewModelProperty = DependencyProperty.Register(
            nameof(PaperDocumentViewModel), typeof(DocumentViewModel), typeof(PaperInbox), new PropertyMetadata(null, OnSourcesChanged));

        /// <summary>
        /// This property is registered without a change callback, so setting it never rebuilds the
        /// list.
        /// </summary>
        public static readonly DependencyProperty SlidingPanelsProperty = DependencyProperty.Register(
            nameof(SlidingPanels), typeof(ObservableCollection<SlidingPanel>), typeof(PaperInbox), new PropertyMetadata(null));

        private readonly WrapPanel _pages = new WrapPanel();

        public PaperInbox()
        {
            Content = new System.Windows.Controls.ScrollViewer { Content = _pages };
        }

        public ObservableCollection<Guid> DroppedPages
        {
            get { return (ObservableCollection<Guid>)GetValue(DroppedPagesProperty); }
            set { SetValue(DroppedPagesProperty, value); }
        }

        public DocumentViewModel PaperDocumentViewModel
        {
            get { return (DocumentViewModel)GetValue(PaperDocumentViewModelProperty); }
            set { SetValue(PaperDocumentViewModelProperty, value); }
        }

        public ObservableCollection<SlidingPanel> SlidingPanels
        {
            get { return (ObservableCollection<SlidingPanel>)GetValue(SlidingPanelsProperty); }
            set { SetValue(SlidingPanelsProperty, value); }
        }

        private static void OnSourcesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var inbox = (PaperInbox)d;
            // DroppedPages and PaperDocumentViewModel share this callback. Each unhooks the old
            // collection or the old document's Items before hooking the new one, so a replaced
            // collection stops triggering rebuilds.
            if (e.OldValue is INotifyCollectionChanged oldCollection)
            {
                oldCollection.CollectionChanged -= inbox.OnCollectionChanged;
            }
            if (e.NewValue is INotifyCollectionChanged newCollection)
            {
                newCollection.CollectionChanged += inbox.OnCollectionChanged;
            }
            if (e.OldValue is DocumentViewModel oldDocument)
            {
                oldDocument.Items.CollectionChanged -= inbox.OnCollectionChanged;
            }
            if (e.NewValue is DocumentViewModel newDocument)
            {
                newDocument.Items.CollectionChanged += inbox.OnCollectionChanged;
            }
            // The new value is already set when this callback runs, so the rebuild reads it.
            inbox.ShowPages();
        }

        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // The rebuild is queued instead of running inside the notification, so it sees the
            // collection after the change has finished. Several changes in a row queue several
            // rebuilds.
            Dispatcher.BeginInvoke(new Action(ShowPages));
        }

        /// <summary>
        /// Shows one entry per page of the paper document not in DroppedPages.
        /// </summary>
        private void ShowPages()
        {
            // The list is rebuilt from scratch each time, and without a document the inbox stays
            // empty.
            _pages.Children.Clear();
            if (PaperDocumentViewModel == null)
            {
                return;
            }

            // A null DroppedPages hides nothing, so every page of the document is shown.
            foreach (var page in PaperDocumentViewModel.GetAllPageViewModels()
                .Where(p => DroppedPages == null || !DroppedPages.Contains(p.Model.Id)))
            {
                var entry = new System.Windows.Controls.Button { Content = page.PageAddress + " " + page.PageNumber, Margin = new Thickness(4), Tag = page };
                // Mouse and touch both start the drag on press, before the button handles a click.
                entry.PreviewMouseLeftButtonDown += (s, e) => BeginDrag(entry, page);
                entry.PreviewTouchDown += (s, e) => BeginDrag(entry, page);
                _pages.Children.Add(entry);
            }
        }

        private void BeginDrag(FrameworkElement element, PageViewModel page)
        {
            var data = new DataObject();
            // The page's model travels in the drag, not its view model.
            data.SetData(PaperPageDataFormat, page.Model);
            // This is a copy drag with an empty device list, and the cursor keeps its size and
            // angle.
            var cursor = SurfaceDragDrop.BeginDragDrop(this, element, element, data, Enumerable.Empty<System.Windows.Input.InputDevice>(), DragDropEffects.Copy);
            cursor.CanRotate = false;
            cursor.CanScale = false;
        }
    }
}
