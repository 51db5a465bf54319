/*
 * Draws the background items as bordered images on a canvas and keeps one selected item. Setting
 * ItemsSource moves the change subscription to the new collection and then rebuilds. Any change to
 * the collection also rebuilds every container from scratch, and each container is stored in a
 * dictionary keyed by its item. Selection only comes from outside, through
 * TrySelectBackgroundItem. It hit-tests the items' bounds at the tap position and moves the
 * highlight colour from the old border to the new one.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using InputFramework.WPFDevices.PreProcessing;
using Qualadex.ViewModel;

namespace Qualadex.Controls
{
    /// <summary>
    /// The document's background content (images below the ink), drawn in inner canvas coordinates
    /// (ViewTransform is the ink canvas's inner transform). A tap with the select tool selects the item under it.
    /// </summary>
    public class BackgroundLayer : Canvas
    {
        /// <summary>
        /// Holds one Border per item of the current collection. It is emptied and refilled on every
        /// Rebuild, so containers never outlive a collection change.
        /// </summary>
        private readonly Dictionary<ContentVM, FrameworkElement> _containers = new Dictionary<ContentVM, FrameworkElement>();
        private ObservableCollection<ContentVM> _itemsSource;

        public BackgroundLayer()
        {
            // Taps reach the layer only through TrySelectBackgroundItem; the ink canvas above takes all input.
            this.IsHitTestVisible = false;
        }

        public Transform ViewTransform
        {
            get { return this.RenderTransform; }
            set { this.RenderTransform = value; }
        }

        public ObservableCollection<ContentVM> ItemsSource
        {
            get { return _itemsSource; }
            // The old collection is unsubscribed first, so a replaced collection can no longer
            // trigger rebuilds.
            set
            {
                if (_itemsSource != null)
                {
                    _itemsSource.CollectionChanged -= this.OnItemsChanged;
                }
                _itemsSource = value;
                if (_itemsSource != null)
                {
                    _itemsSource.CollectionChanged += this.OnItemsChanged;
                }
                this.Rebuild();
            }
        }

        public ContentVM SelectedItem { get; private set; }

        /// <summary>
        /// Returns null for a null item, or for an item that has no container in the current
        /// collection.
        /// </summary>
        public FrameworkElement ContainerFromItem(ContentVM item)
        {
            FrameworkElement container;
            return item != null && _containers.TryGetValue(item, out container) ? container : null;
        }

        /// <summary>
        /// Selects the topmost background item under the tap; returns false (and clears the selection) when there is none.
        /// </summary>
        public bool TrySelectBackgroundItem(SingleTapRoutedEventArgs e)
        {
            Point position = e.GetPosition(this);
            // Reverse walks from the last item back to the first, so where items overlap the later
            // one, drawn on top, wins. For example, if items 0 and 2 both contain the point, item
            // 2 is selected. A null source gives null, which clears the selection.
            ContentVM hit = _itemsSource?.Reverse().FirstOrDefault(item => item.GetTransformedBounds().Contains(position));
            this.Select(hit);
            return hit != null;
        }

        private void Select(ContentVM item)
        {
            // The old highlight is cleared first; an old item without a container has nothing to
            // clear.
            FrameworkElement old = this.ContainerFromItem(this.SelectedItem);
            if (old is Border oldBorder)
            {
                oldBorder.BorderBrush = null;
            }
            this.SelectedItem = item;
            if (this.ContainerFromItem(item) is Border border)
            {
                // Falls back to DodgerBlue when no HighlightBrush resource can be found.
                border.BorderBrush = (Brush)this.TryFindResource("HighlightBrush") ?? Brushes.DodgerBlue;
            }
        }

        private void OnItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Every kind of change, even a single add, rebuilds the whole layer.
            this.Rebuild();
        }

        private void Rebuild()
        {
            this.Children.Clear();
            _containers.Clear();
            if (_itemsSource == null)
            {
                this.SelectedItem = null;
                return;
            }
            foreach (ContentVM item in _itemsSource)
            {
                FrameworkElement container = this.CreateContainer(item);
                _containers[item] = container;
                this.Children.Add(container);
            }
            // The selection is kept only while its item is still in the collection; otherwise it
            // is cleared.
            if (this.SelectedItem != null && !_containers.ContainsKey(this.SelectedItem))
            {
                this.SelectedItem = null;
            }
        }

        private FrameworkElement CreateContainer(ContentVM item)
        {
            // Size and position are fixed here from the item's transformed bounds, so later
            // changes to an item show only after the next rebuild.
            Rect bounds = item.GetTransformedBounds();
            // The 3-pixel border is always there with a null brush, so selecting only colours it
            // and never shifts the layout. Negative sizes are clamped to 0.
            var border = new Border
            {
                BorderThickness = new Thickness(3),
                Width = Math.Max(0, bounds.Width),
                Height = Math.Max(0, bounds.Height)
            };
            SetLeft(border, bounds.X);
            SetTop(border, bounds.Y);

            // Only ImageVM items with a URL get an image; every other item stays an empty border.
            ImageVM image = item as ImageVM;
            if (image?.Model?.Url != null)
            {
                try
                {
                    // Accepts a relative or absolute URI. If the URI or the bitmap throws here,
                    // the error is logged and the border stays empty.
                    border.Child = new Image { Source = new BitmapImage(new Uri(image.Model.Url, UriKind.RelativeOrAbsolute)), Stretch = Stretch.Fill };
                }
                catch (Exception ex)
                {
                    Trace.TraceWarning($"BackgroundLayer: cannot show image {image.Model.Url}: {ex.Message}");
                }
            }
            return border;
        }
    }
}
