using System;
using System.Collections;
using System.Collections.Specialized;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using InputFramework.MultiUserControls.Utilities;
using Pinboard.DataModel;
using Pinboard.View.Viewer;

namespace Pinboard.View
{
    /// <summary>
    /// Base of a view that shows the active view model: it follows the model's items and
    /// connections and creates the viewers of its items. The first model it is given raises
    /// ViewModelInitialized and then shows the model's items and connections as added; a later
    /// model raises ViewModelUpdated (the view rebuilds itself).
    /// </summary>
    public class MetaView : UserControl, IActiveViewModel
    {
        private static readonly TimeSpan FadeInDuration = TimeSpan.FromMilliseconds(200);

        private readonly ConditionalWeakTable<ContentItem, MetaViewer> _createdViewers = new ConditionalWeakTable<ContentItem, MetaViewer>();

        private IViewModel _viewModel;

        public event EventHandler ViewModelInitialized;

        public event EventHandler ViewModelUpdated;

        /// <summary>
        /// The next z index to give; raised each time an element is brought to the top.
        /// </summary>
        public int ZCounter { get; set; }

        public IViewModel ViewModel
        {
            get { return _viewModel; }
            set
            {
                if (ReferenceEquals(_viewModel, value))
                {
                    return;
                }

                var previous = _viewModel;
                if (previous != null)
                {
                    previous.DataModel.Items.CollectionChanged -= OnItemsCollectionChanged;
                    previous.DataModel.Connections.CollectionChanged -= OnConnectionCollectionChanged;
                }

                _viewModel = value;
                if (_viewModel == null)
                {
                    return;
                }

                _viewModel.DataModel.Items.CollectionChanged += OnItemsCollectionChanged;
                _viewModel.DataModel.Connections.CollectionChanged += OnConnectionCollectionChanged;

                if (previous == null)
                {
                    ViewModelInitialized?.Invoke(this, EventArgs.Empty);

                    // The model may already hold content (e.g. a document opened at start).
                    if (_viewModel.DataModel.Items.Count > 0)
                    {
                        OnItemsCollectionChanged(_viewModel.DataModel.Items, new NotifyCollectionChangedEventArgs(
                            NotifyCollectionChangedAction.Add, _viewModel.DataModel.Items.ToList()));
                    }

                    if (_viewModel.DataModel.Connections.Count > 0)
                    {
                        OnConnectionCollectionChanged(_viewModel.DataModel.Connections, new NotifyCollectionChangedEventArgs(
                            NotifyCollectionChangedAction.Add, _viewModel.DataModel.Connections.ToList()));
                    }
                }
                else
                {
                    ViewModelUpdated?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        // Virtual rather than abstract: the XAML compiler needs a non-abstract base with a public default
        // constructor for a named XAML root (WallView). The view overrides both.
        protected virtual void OnItemsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
        }

        protected virtual void OnConnectionCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
        }

        /// <summary>
        /// Returns the viewer of the item. Unless forced, a viewer made earlier for the same item
        /// that is still in use is returned again (its new container takes it from the old one);
        /// otherwise a new viewer is made. An animated viewer fades in.
        /// </summary>
        public MetaViewer CreateItemViewer(ContentItem item, bool animate = false, bool forceCreation = false)
        {
            if (!forceCreation && _createdViewers.TryGetValue(item, out var existing) && !existing.IsDisposed)
            {
                return existing;
            }

            var viewer = Singleton<ViewerFactory>.Instance.CreateItemViewer(item, initializeForPrinting: false, isBackgroundViewer: false);
            _createdViewers.Remove(item);
            _createdViewers.Add(item, viewer);

            if (animate)
            {
                viewer.Opacity = 0;
                viewer.BeginAnimation(OpacityProperty, new DoubleAnimation(1, FadeInDuration));
            }

            return viewer;
        }

        /// <summary>
        /// The viewer of the item among the containers in children; null when none shows it.
        /// </summary>
        public MetaViewer GetViewer(ContentItem item, UIElementCollection children)
        {
            return GetContainer(item, children)?.MetaViewer;
        }

        public MetaContainer GetContainer(ContentItem item, UIElementCollection children)
        {
            if (item == null || children == null)
            {
                return null;
            }

            return children.OfType<MetaContainer>().FirstOrDefault(container => container.MetaViewer?.Item != null && container.MetaViewer.Item.GUID == item.GUID);
        }

        /// <summary>
        /// The model's own item of the viewer (looked up by id, stacks included); the viewer's item
        /// when the model does not hold it.
        /// </summary>
        public ContentItem GetContentItem(MetaViewer viewer)
        {
            if (viewer?.Item == null)
            {
                return null;
            }

            return ViewModel?.GetContentItemByGUID(viewer.Item.GUID, includeStackedItems: true) ?? viewer.Item;
        }
    }
}
