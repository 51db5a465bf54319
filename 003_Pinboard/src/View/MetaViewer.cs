using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using InputFramework.WPFDevices.PreProcessing;
using Pinboard.DataModel;

namespace Pinboard.View
{
    /// <summary>
    /// Base of every viewer of a content item on the wall. The viewer has the item's size; its
    /// container (MetaContainer) is placed at the item's position and scaled by the item's scale
    /// factor. A tap asks the wall to select the viewer; edit mode is the item's EditMode.
    /// </summary>
    public abstract class MetaViewer : UserControl, IDisposable
    {
        public static readonly RoutedEvent RequestToBeSelectedEvent = EventManager.RegisterRoutedEvent(
            "RequestToBeSelected", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(MetaViewer));

        public static readonly RoutedEvent EditModeChangedEvent = EventManager.RegisterRoutedEvent(
            "EditModeChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(MetaViewer));

        /// <summary>
        /// Raised by an element inside the viewer (e.g. an editor left empty) to have the viewer
        /// removed from the wall.
        /// </summary>
        public static readonly RoutedEvent KillMeEvent = EventManager.RegisterRoutedEvent(
            "KillMe", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(MetaViewer));

        public delegate void SelectionStateChangedEvent(object sender, EventArgs e);

        private ContentItem _item;
        private MetaContainer _metaContainer;
        private bool _freezeTransformation;
        private bool _selected;

        protected MetaViewer()
        {
            AddHandler(KillMeEvent, new RoutedEventHandler(OnKillMeRequested));
            PreProcessor.AddSingleTapEventHandler(this, OnSingleTapOnViewer);
        }

        protected MetaViewer(ContentItem item, bool isPrintViewer = false, bool isBackgroundViewer = false)
            : this()
        {
            IsPrintViewer = isPrintViewer;
            IsBackgroundViewer = isBackgroundViewer;
            Item = item;
            Visibility = item.IsVisible ? Visibility.Visible : Visibility.Collapsed;

            SetBinding(WidthProperty, new Binding(nameof(ContentItem.Width)) { Source = item, Mode = BindingMode.OneWay });
            SetBinding(HeightProperty, new Binding(nameof(ContentItem.Height)) { Source = item, Mode = BindingMode.OneWay });
        }

        public event EventHandler EditModeChanged;

        public event EventHandler FreezeTransformationStateChanged;

        public event EventHandler KillMe;

        /// <summary>
        /// Raised when the item's width, height or scale changes.
        /// </summary>
        public event EventHandler ViewerSizeChanged;

        public event SelectionStateChangedEvent SelectionStateChanged;

        /// <summary>
        /// The shown item. Setting another item moves the change notifications to it.
        /// </summary>
        public ContentItem Item
        {
            get { return _item; }
            set
            {
                if (ReferenceEquals(_item, value))
                {
                    return;
                }

                if (_item != null)
                {
                    _item.PropertyChanged -= OnViewerItemPropertyChanged;
                }

                _item = value;

                if (_item != null)
                {
                    _item.PropertyChanged += OnViewerItemPropertyChanged;
                }
            }
        }

        /// <summary>
        /// The container that holds this viewer. The container follows the item's position and
        /// scale factor.
        /// </summary>
        public MetaContainer MetaContainer
        {
            get { return _metaContainer; }
            set
            {
                if (ReferenceEquals(_metaContainer, value))
                {
                    return;
                }

                if (_metaContainer != null)
                {
                    BindingOperations.ClearBinding(_metaContainer, Canvas.LeftProperty);
                    BindingOperations.ClearBinding(_metaContainer, Canvas.TopProperty);
                    BindingOperations.ClearBinding(_metaContainer, MetaContainer.ScaleFactorProperty);
                }

                _metaContainer = value;

                if (_metaContainer != null)
                {
                    _metaContainer.SetBinding(Canvas.LeftProperty, new Binding("Position.X") { Source = _metaContainer, Mode = BindingMode.OneWay });
                    _metaContainer.SetBinding(Canvas.TopProperty, new Binding("Position.Y") { Source = _metaContainer, Mode = BindingMode.OneWay });
                    _metaContainer.SetBinding(MetaContainer.ScaleFactorProperty, new Binding(nameof(ContentItem.ScaleFactor)) { Source = Item, Mode = BindingMode.OneWay });
                }
            }
        }

        /// <summary>
        /// The scale factor of the item, which the container shows.
        /// </summary>
        public double MetaContainerScaleFactor
        {
            get { return Item.ScaleFactor; }
            set { Item.ScaleFactor = value; }
        }

        public bool IsPrintViewer { get; }

        public bool IsBackgroundViewer { get; }

        public bool IsDisposed { get; private set; }

        public bool EditMode
        {
            get { return Item != null && Item.EditMode; }
            set
            {
                if (Item != null)
                {
                    Item.EditMode = value;
                }
            }
        }

        /// <summary>
        /// A frozen viewer cannot be moved or scaled, and its pin is left as it is.
        /// </summary>
        public bool FreezeTransformation
        {
            get { return _freezeTransformation; }
            set
            {
                if (_freezeTransformation == value)
                {
                    return;
                }

                _freezeTransformation = value;
                FreezeTransformationStateChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public bool Grouped { get; set; }

        /// <summary>
        /// The stack the viewer is shown in; null when it is not grouped.
        /// </summary>
        public ItemStack Group { get; private set; }

        public bool Marked { get; set; }

        /// <summary>
        /// Set while the viewer is dragged to be deleted; the wall removes it when the drag ends.
        /// </summary>
        public bool AboutToDelete { get; set; }

        /// <summary>
        /// Background and print viewers, and viewers in edit mode, cannot be selected.
        /// </summary>
        public virtual bool Selectable => !IsBackgroundViewer && !IsPrintViewer && !EditMode;

        public bool Selected
        {
            get { return _selected; }
            set
            {
                if (_selected == value)
                {
                    return;
                }

                _selected = value;
                SelectionStateChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public void SetGrouped(ItemStack stack)
        {
            Group = stack;
            Grouped = stack != null;
        }

        /// <summary>
        /// Asks the wall to remove the viewer and its item. Without force a viewer in edit mode
        /// (someone works on it) stays.
        /// </summary>
        public void Kill(bool force)
        {
            if (!force && EditMode)
            {
                return;
            }

            KillMe?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Called when the container has finished moving or scaling; the container is laid out
        /// again so menus placed from its corners use its current place.
        /// </summary>
        public virtual void OnUpdateContextMenuPosition()
        {
            MetaContainer?.UpdateLayout();
        }

        public virtual void Dispose()
        {
            IsDisposed = true;
            PreProcessor.RemoveSingleTapEventHandler(this, OnSingleTapOnViewer);
            RemoveHandler(KillMeEvent, new RoutedEventHandler(OnKillMeRequested));
            MetaContainer = null;
            Item = null;
        }

        private void OnViewerItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(ContentItem.EditMode):
                    EditModeChanged?.Invoke(this, EventArgs.Empty);
                    RaiseEvent(new RoutedEventArgs(EditModeChangedEvent, this));
                    break;
                case nameof(ContentItem.Width):
                case nameof(ContentItem.Height):
                case nameof(ContentItem.ScaleFactor):
                    ViewerSizeChanged?.Invoke(this, EventArgs.Empty);
                    break;
                case nameof(ContentItem.IsVisible):
                    Visibility = Item.IsVisible ? Visibility.Visible : Visibility.Collapsed;
                    break;
            }
        }

        private void OnKillMeRequested(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            Kill(true);
        }

        private void OnSingleTapOnViewer(object sender, SingleTapRoutedEventArgs e)
        {
            if (!EditMode)
            {
                RaiseEvent(new RoutedEventArgs(RequestToBeSelectedEvent, this));
            }
        }
    }
}
