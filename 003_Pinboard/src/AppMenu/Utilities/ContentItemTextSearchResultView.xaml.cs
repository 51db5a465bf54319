/*
 * Displays a content item as a text search result, along with a command for navigating to it. Each
 * change of Item replaces the child of uxPlaceholder with a new viewer from the ViewerFactory
 * singleton. NavigateToItemCommand is only stored here so the XAML can bind to it.
 */
using System.Windows;
using InputFramework.MultiUserControls.Utilities;
using Pinboard.DataModel;
using Pinboard.View;
using Pinboard.View.Viewer;

namespace Pinboard.AppMenu.Utilities
{
    /// <summary>
    /// Interaction logic for ContentItemTextSearchResultView.xaml
    /// </summary>
    public partial class ContentItemTextSearchResultView
    {
        public static readonly DependencyProperty ItemProperty =
            DependencyProperty.Register("Item", typeof(ContentItem), typeof(ContentItemTextSearchResultView), new PropertyMetadata(null, OnItemChanged));

        public static readonly DependencyProperty NavigateToItemCommandProperty =
            DependencyProperty.Register("NavigateToItemCommand", typeof(DelegateCommand), typeof (ContentItemTextSearchResultView));
        
        public ContentItemTextSearchResultView()
        {
            InitializeComponent();
        }
        
        public ContentItem Item
        {
            get => (ContentItem) GetValue(ItemProperty);
            set => SetValue(ItemProperty, value);
        }

        /// <summary>
        /// Runs on each Item change and rebuilds the viewer from the new value.
        /// </summary>
        private static void OnItemChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (ContentItemTextSearchResultView) d;
            control.CreateViewer(control.Item);
        }

        public DelegateCommand NavigateToItemCommand
        {
            get => (DelegateCommand) GetValue(NavigateToItemCommandProperty);
            set => SetValue(NavigateToItemCommandProperty, value);
        }

        /// <summary>
        /// Clearing before adding keeps at most one viewer in the placeholder. The factory is
        /// called with the same flag arguments as in the reaction view.
        /// </summary>
        private void CreateViewer(ContentItem item)
        {
            var viewer = Singleton<ViewerFactory>.Instance.CreateItemViewer(item, false, true);
            uxPlaceholder.Children.Clear();
            uxPlaceholder.Children.Add(viewer);
        }
    }
}
