/*
 * Shows a content item in the wall background. Setting Item asks the shared ViewerFactory for a
 * background viewer and puts it in the placeholder panel, and setting Item to null empties that
 * panel. The new viewer and this container are linked both ways, through MetaViewer here and the
 * viewer's MetaContainer.
 */
using System.Windows;
using System.Windows.Controls;
using InputFramework.MultiUserControls.Utilities;
using Pinboard.DataModel;
using Pinboard.View.Viewer;

namespace Pinboard.View
{
    /// <summary>
    /// This is the container form items that are in the background of the wall.
    /// </summary>
    public partial class BackgroundItemContainer : MetaContainer
    {
        public static readonly DependencyProperty ItemProperty = DependencyProperty.Register("Item", typeof(ContentItem), typeof(BackgroundItemContainer), new UIPropertyMetadata(null, OnItemChanged));
        public BackgroundItemContainer()
        {
            InitializeComponent();
        }

        public ContentItem Item
        {
            get { return (ContentItem)GetValue(ItemProperty); }
            set { SetValue(ItemProperty, value); }
        }

        private static void OnItemChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Called for every change of Item, including the change to null, so the placeholder
            // follows the current value.
            var backgroundItemContainer = (BackgroundItemContainer)d;
            if (backgroundItemContainer.Item != null)
                backgroundItemContainer.CreateViewer(backgroundItemContainer.Item);
            else
                backgroundItemContainer.RemoveViewer();
        }

        private void CreateViewer(ContentItem item)
        {
            var viewer = Singleton<ViewerFactory>.Instance.CreateItemViewer(item, initializeForPrinting: false, isBackgroundViewer: true);

            // Clearing first keeps at most one viewer in the placeholder, so a viewer built for an
            // earlier item is replaced rather than stacked.
            uxPlaceholder.Children.Clear();
            uxPlaceholder.Children.Add(viewer);
            MetaViewer = viewer;
            viewer.MetaContainer = this;
        }

        private void RemoveViewer()
        {
            uxPlaceholder.Children.Clear();
        }
    }
}
