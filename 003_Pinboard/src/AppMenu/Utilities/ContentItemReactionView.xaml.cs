/*
 * Shows one content item together with the number of times a chosen reaction appears on it.
 * Setting Item rebuilds the embedded viewer through the ViewerFactory singleton. Setting
 * MainReaction hooks or unhooks a filter on the SortedReactionsSource resource, so the reaction
 * group matching MainReaction is left out of the grouped reaction list. MainReactionCount is
 * computed on every read, so both change callbacks raise PropertyChanged for it by hand.
 */
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using Pinboard.DataModel;
using Pinboard.View;
using Pinboard.View.Viewer;
using InputFramework.MultiUserControls.Utilities;

namespace Pinboard.AppMenu.Utilities
{
    /// <summary>
    /// Interaction logic for ContentItemReactionView.xaml
    /// </summary>
    public partial class ContentItemReactionView : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public ContentItemReactionView()
        {
            InitializeComponent();
        }


        public static readonly DependencyProperty MainReactionProperty =
            DependencyProperty.Register("MainReaction", typeof(string), typeof(ContentItemReactionView),
                new UIPropertyMetadata(null, OnMainReactionChanged));

        public string MainReaction
        {
            get => (string) GetValue(MainReactionProperty);
            set => SetValue(MainReactionProperty, value);
        }

        /// <summary>
        /// Adds the filter when a reaction is set and removes it when the reaction is cleared to
        /// null. If the resource is missing or is not a CollectionViewSource, only the count
        /// notification is raised.
        /// </summary>
        private static void OnMainReactionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (ContentItemReactionView) d;
            var sortedReactionsSource = control.FindResource("SortedReactionsSource") as CollectionViewSource;
            if (e.NewValue != null)
            {
                if (sortedReactionsSource != null) sortedReactionsSource.Filter += control.SortedReactionSourceFilter;
            }
            else
            {
                if (sortedReactionsSource != null) sortedReactionsSource.Filter -= control.SortedReactionSourceFilter;
            }

            control.OnPropertyChanged(nameof(MainReactionCount));
        }


        public static readonly DependencyProperty ItemProperty =
            DependencyProperty.Register("Item", typeof(ContentItem), typeof(ContentItemReactionView),
                new UIPropertyMetadata(null, OnItemChanged));

        public ContentItem Item
        {
            get => (ContentItem) GetValue(ItemProperty);
            set => SetValue(ItemProperty, value);
        }

        private static void OnItemChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (ContentItemReactionView) d;
            control.CreateViewer(control.Item);
            control.OnPropertyChanged(nameof(MainReactionCount));
        }

        public static readonly DependencyProperty NavigateToItemCommandProperty =
            DependencyProperty.Register("NavigateToItemCommand", typeof(DelegateCommand),
                typeof(ContentItemReactionView));

        public DelegateCommand NavigateToItemCommand
        {
            get => (DelegateCommand) GetValue(NavigateToItemCommandProperty);
            set => SetValue(NavigateToItemCommandProperty, value);
        }

        /// <summary>
        /// Counts the item's reactions whose Content equals MainReaction. For example, reactions
        /// "a", "b", "a" with MainReaction "a" give 2. Returns 0 when either property is null.
        /// </summary>
        public int MainReactionCount
        {
            get
            {
                if (MainReaction != null && Item != null)
                    return Item.Reactions.Count(reaction => reaction.Content.Equals(MainReaction));

                return 0;
            }
        }

        protected virtual void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Clearing first leaves only the viewer for the current item in the placeholder.
        /// </summary>
        private void CreateViewer(ContentItem item)
        {
            var viewer = Singleton<ViewerFactory>.Instance.CreateItemViewer(item, false, true);
            uxPlaceholder.Children.Clear();
            uxPlaceholder.Children.Add(viewer);
        }

        /// <summary>
        /// Only group entries are judged here. Other entries, and any call while MainReaction is
        /// null, leave e.Accepted as it was. A group whose name as text equals MainReaction is
        /// rejected, and every other group is accepted.
        /// </summary>
        private void SortedReactionSourceFilter(object sender, FilterEventArgs e)
        {
            if (!(e.Item is CollectionViewGroup item))
                return;

            if (MainReaction == null)
                return;

            e.Accepted = item.Name.ToString() != MainReaction ? true : false;
        }
    }
}
