/*
 * Keeps the FilteredItems collection in step with the pages of the DocumentViewModel that serves
 * as data context, grouping them by pen, modified time or paper type according to the document's
 * FilterType string. Once loaded, the panel listens to three sources: the document's Items
 * collection, the PropertyChanged event of each added page, and the document's own PropertyChanged
 * event. Each of these leads into UpdateFilter, which does nothing unless the VisibilityState
 * group is in its Visible state. Activation and FilterType changes go through a wrapper that shows
 * a processing feedback window unless one is already open. A flag that is reset on each visual
 * state change into Visible lets SwitchedToVisibleState fire at most once per switch, after the
 * show animation completes.
 */
namespace Paper.View
{
    #region Using Directives

    using Common.Messaging;
    using Paper;
    using InputFramework.Input;
    using InputFramework.MultiUserControls.Controls;
    using static InputFramework.MultiUserControls.Dialogs.FeedbackWindow;
    using static InputFramework.MultiUserControls.FrameworkNotificationsExtensions;
    using InputFramework.MultiUserControls.Utilities;
    using InputFramework.MultiUserControls.Utilities.VisualTree;
    using InputFramework.Pen;
    using InputFramework.Touch;
    using Ionic.Zip;
    using Microsoft.Surface.Presentation;
    using Microsoft.Surface.Presentation.Controls;
    using Microsoft.Surface.Presentation.Input;

    using Paper.StreamingPages;
    using Paper.Utilities;
    using Paper.ViewModel;

    using System;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;

    #endregion

    /// <summary>
    /// Interaction logic for FilterPanel.xaml
    /// </summary>
    public partial class FilterPanel : UserControl, IItemPanel
    {

        #region Private Variables

        
        /// <summary>
        /// Stamped at construction and after every filter pass that runs while Visible, even when
        /// FilterType matches no known value.
        /// </summary>
        private DateTime _lastUpdate;

        /// <summary>
        /// Backing field for IsActive; only a change from false to true starts a refresh.
        /// </summary>
        private bool _isActive;
        /// <summary>
        /// Starts true so that the first appearance of the panel can raise SwitchedToVisibleState.
        /// </summary>
        private bool _raiseSwitchToVisible = true;
        
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="FilterPanel" /> class.
        /// </summary>
        public FilterPanel()
        {
            this.InitializeComponent();
            // Handlers are attached in Loaded because the DataContext is only inspected there.
            Loaded += FilterPanel_Loaded;
            // Person stays as the icon until a filter pass picks the pen, clock or pages icon.
            this.Icon = IconSet.Person;

            _lastUpdate = DateTime.Now;
        }


        #endregion

        void FilterPanel_Loaded(object sender, RoutedEventArgs e)
        {
            // The test compares exact types, so a subclass of DocumentViewModel does not match,
            // and the panel then gets no FilteredItems collection and no handlers.
            if (this.DataContext.GetType() == typeof(DocumentViewModel))
            {
                //init filter items collection
                this.FilteredItems = new ObservableCollection<ItemViewModel>();

                ((DocumentViewModel)this.DataContext).Items.CollectionChanged += Items_CollectionChanged;

                this.IsVisibleChanged += FilterPanel_IsVisibleChanged;

                ((DocumentViewModel)this.DataContext).PropertyChanged += DocumentViewModel_PropertyChanged;
            }
        }

        void DocumentViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only FilterType changes lead to a full, non-incremental refresh shown with feedback;
            // all other document properties are ignored.
            if (e.PropertyName == "FilterType")
            {
                UpdateFilterWithFeedbackWindow((DocumentViewModel) this.DataContext, false);
            }
        }

        private void FilterPanel_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
        }

        // Update filter when items change
        void Items_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Removals and resets carry NewItems as null, so they trigger no update here.
            if (e.NewItems != null)
            {
                // Items that are not exactly PageViewModel get no page subscription, but they
                // still lead to the incremental update below.
                foreach (object newItem in e.NewItems)
                {
                    //get notification when page changed
                    if (newItem != null &&
                        newItem.GetType() == typeof(PageViewModel))
                    {
                        ((PageViewModel)newItem).PropertyChanged += Item_PropertyChanged;
                    }
                }
                
                // Runs once per collection change, after all new pages are hooked, with the
                // incremental flag set.
                UpdateFilter((DocumentViewModel) this.DataContext, true);
            }
            
        }

        void Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A pen change rebuilds the filter fully, an Orientation change updates it
            // incrementally, and other page properties are ignored.
            if (e.PropertyName == "Pens" )
            {
                UpdateFilter((DocumentViewModel) this.DataContext, false);
            }else if (e.PropertyName == "Orientation" )
            {
                UpdateFilter((DocumentViewModel)this.DataContext, true);
            }
        }

        public event EventHandler SwitchedToVisibleState; 

        void RaiseSwitchedToVisibleState(object sender, EventArgs args)
        {
            // raise SwitchedToVisibleState event when user control is made visible to the user (preferably after animation has finished)
            // The animation also get triggered if the user control switches from invisible to collapsed, therefore the VisualState is checked.
            if (_raiseSwitchToVisible)
            {
                if (this.VisibilityState.CurrentState == this.Visible)
                {
                    // With no subscriber, the flag stays true, so a later completed animation can
                    // still raise the event.
                    if (SwitchedToVisibleState != null)
                    {
                        // The flag is cleared before raising, so a handler that causes another
                        // completion does not raise the event a second time.
                        _raiseSwitchToVisible = false;
                        this.SwitchedToVisibleState(this, EventArgs.Empty);
                    }
                } 
            }
        }
        #region Properties & Dependency Properties

        /// <summary>
        /// Null until Loaded finds a DocumentViewModel; ItemFilter fills this collection on each
        /// pass.
        /// </summary>
        public ObservableCollection<ItemViewModel> FilteredItems
        {
            get { return (ObservableCollection<ItemViewModel>)this.GetValue(FilteredItemsProperty); }
            set { this.SetValue(FilteredItemsProperty, value); }
        }

        // Using a DependencyProperty as the backing store for FilteredItems.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty FilteredItemsProperty =
            DependencyProperty.Register("FilteredItems", typeof(ObservableCollection<ItemViewModel>), typeof(FilterPanel), new UIPropertyMetadata(null));
        
        public IconSet Icon
        {
            get { return (IconSet)GetValue(IconProperty); }
            set { SetValue(IconProperty, value); }
        }

        // Using a DependencyProperty as the backing store for Icon.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty IconProperty =
            DependencyProperty.Register("Icon", typeof(IconSet), typeof(FilterPanel), new UIPropertyMetadata(IconSet.Person));
        
        #endregion

        #region IItemPanel implementation
        #region public bool IsActive {...}
        /// <summary>
        /// Setting false, or setting the current value, has no effect beyond storing it.
        /// </summary>
        public bool IsActive
        {
            get { return _isActive; }
            set
            {
                if (_isActive != value)
                {
                    _isActive = value;

                    if (_isActive)
                    {
                        UpdateFilterWithFeedbackWindow((DocumentViewModel) this.DataContext, false); 
                    }
                }
            }
        }
        #endregion

        #region public bool IsVisible {...}
        /// <summary>
        /// Explicit implementation that forwards to UIElement.IsVisible, so the interface view and
        /// the WPF property agree.
        /// </summary>
        bool IItemPanel.IsVisible
        {
            get { return this.IsVisible; }
        }
        #endregion

        #region Event handler for pages dragged back into filter panel

        private void OnDropTargetDrop(object sender, SurfaceDragDropEventArgs e)
        {
            // The as cast leaves PageVM null when the dragged data is not a PageViewModel, and
            // that null is passed on unchanged.
            PageViewModel PageVM = e.Cursor.Data as PageViewModel;
            
            if (this.DataContext.GetType() == typeof(DocumentViewModel))
            {
                DocumentViewModel docModel = (DocumentViewModel)(this.DataContext);
                docModel.UndeleteFromWasteBin(PageVM);
                // Full refresh without a feedback window, so the restored page shows in the
                // filter.
                UpdateFilter(docModel, false);
            }
        }

        #endregion
        #endregion

        #region Event Handlers

        /// <summary>
        /// Update the filter panel, depending on the current filter type
        /// </summary>
        /// <param name="docModel"></param>
        private void UpdateFilter(DocumentViewModel docModel, bool incrementel)
        {
            // Outside the Visible state the call changes nothing, including the icon and
            // _lastUpdate, so the filter stays out of date until a later trigger such as IsActive
            // or FilterType.
            if (VisibilityState.CurrentState == Visible)
            {
                // FilterType is compared case-sensitively with "pen", "time" and "type"; any other
                // value leaves FilteredItems and the icon as they are.
                if (docModel.FilterType == "pen")
                {
                    ItemFilter.FilterByPens(docModel.GetAllPageViewModels(), FilteredItems, incrementel);

                    // set tab icon
                    this.Icon = IconSet.Pen;
                }
                else if (docModel.FilterType == "time")
                {
                    ItemFilter.FilterByModifiedTime(docModel.GetAllPageViewModels(), FilteredItems, incrementel);

                    // set tab icon
                    this.Icon = IconSet.Clock;
                }
                else if (docModel.FilterType == "type")
                {
                    ItemFilter.FilterByPaperType(docModel.GetAllPageViewModels(), FilteredItems, incrementel);

                    // set tab icon
                    this.Icon = IconSet.PagesSingle;
                } 

                _lastUpdate = DateTime.Now;
            }
        }

        /// <summary>
        /// Show feedback window while updating the filter.
        /// This will not show the window if there is already one shown.
        /// </summary>
        /// <param name="docModel"></param>
        /// <param name="increment"></param>
        private void UpdateFilterWithFeedbackWindow(DocumentViewModel docModel, bool increment)
        {
            // When a feedback window is already open, the filter updates inside it, so a second
            // window is not stacked on top.
            if ((Application.Current.MainWindow as MainWindow).UserNotifications.IsProcessingFeedbackOpen)
            {
                UpdateFilter(docModel, increment);
            }
            else
            {
                // The object returned by ShowProcessingFeedback is disposed once UpdateFilter
                // returns, even if it throws.
                using (this.ShowProcessingFeedback())
                {
                    this.UpdateProcessingFeedbackMessages(FeedbackMessages.FilteringPages,
                            FeedbackMessages.GeneralBridging1,
                            FeedbackMessages.GeneralBridging2);
                    UpdateFilter(docModel, increment);
                }
            }
        }

        private void OnHiddenToVisibleAnimationCompleted(object sender, EventArgs e)
        {
            // VisualState dependent version
            if (this.VisibilityState.CurrentState == this.Visible)
            {
                this.RaiseSwitchedToVisibleState(this, e);
            }
        }

        /// <summary>
        /// This handler runs while the state is changing, before the animation ends, so the flag is
        /// armed ahead of OnHiddenToVisibleAnimationCompleted.
        /// </summary>
        private void OnVisualStateChanging(object sender, VisualStateChangedEventArgs e)
        {
            if (e.NewState != e.OldState)
            {
                if (e.NewState == this.Visible)
                {
                    // setup flag to let the non-animated version know that we've switched to visible.
                    _raiseSwitchToVisible = true;
                }
            }
        }
        #endregion Event Handlers
    }
}
