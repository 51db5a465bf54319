using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using InputFramework.WPFDevices;

namespace Qualadex.UndoRedo.Visualization
{
    /// <summary>
    /// This class is a control for visualizing a region in the <see cref="HistoryVisualization"/>
    /// </summary>
    public class HistoryRegionControl : UserControl
    {
        //Dependency Properties

        /// <summary>
        /// The User who owns the region
        /// </summary>
        public static readonly DependencyProperty OwnerProperty =
            DependencyProperty.Register("Owner", typeof(InteractingUser), typeof(HistoryRegionControl),
                                        new UIPropertyMetadata(null));

        /// <summary>
        /// The Visual Color of the View-Port Frame
        /// </summary>
        public static readonly DependencyProperty RegionColorProperty =
            DependencyProperty.Register("RegionColor", typeof(Brush), typeof(HistoryRegionControl),
                                        new UIPropertyMetadata(Brushes.Red));

        /// <summary>
        /// The visual thickness of the View-Port Frame
        /// </summary>
        public static readonly DependencyProperty RegionThicknessProperty =
            DependencyProperty.Register("RegionThickness", typeof(double), typeof(HistoryRegionControl),
                                        new UIPropertyMetadata(2.0));

        /// <summary>
        /// The View-Port rectangle
        /// </summary>
        public static readonly DependencyProperty RegionProperty =
            DependencyProperty.Register("Region", typeof(Rect), typeof(HistoryRegionControl),
                                        new PropertyMetadata(OnRegionChangedStatic));

        /// <summary>
        /// This flag determines if the movement of the View-Port rectangle should be smooth or immediate
        /// </summary>
        public static readonly DependencyProperty SmoothableProperty =
            DependencyProperty.Register("Smoothable", typeof(bool), typeof(HistoryRegionControl),
                                        new UIPropertyMetadata(false));

        /// <summary>
        /// This flag determines whether the region can be locked or not
        /// </summary>
        public static readonly DependencyProperty LockableProperty =
            DependencyProperty.Register("Lockable", typeof(bool), typeof(HistoryRegionControl),
                                        new UIPropertyMetadata(false));

        /// <summary>
        /// The flag that determines whether the View-Port rectangle is locked or not
        /// Locking it makes it unresponsive to changes, mainly used for editing purposes
        /// </summary>
        public static readonly DependencyProperty LockedProperty =
            DependencyProperty.Register("Locked", typeof(bool), typeof(HistoryRegionControl),
                                        new PropertyMetadata(false, OnLockedChangedStatic));

        /// <summary>
        /// The opacity the element should target when it becomes visible
        /// This is needed because the fade in and out is handled by xaml animations
        /// but the visibility is set to collapsed when the elements aren't shown
        /// </summary>
        public static readonly DependencyProperty TargetOpacityProperty =
            DependencyProperty.Register("TargetOpacity", typeof(double), typeof(HistoryRegionControl),
                                        new UIPropertyMetadata(1.0));

        /// <summary>
        /// The User who owns the region
        /// </summary>
        public InteractingUser Owner
        {
            get { return (InteractingUser)GetValue(OwnerProperty); }
            set { SetValue(OwnerProperty, value); }
        }

        /// <summary>
        /// The Visual Color of the View-Port Frame
        /// </summary>
        public Brush RegionColor
        {
            get { return (Brush)GetValue(RegionColorProperty); }
            set { SetValue(RegionColorProperty, value); }
        }

        /// <summary>
        /// The visual thickness of the View-Port Frame
        /// </summary>
        public double RegionThickness
        {
            get { return (double)GetValue(RegionThicknessProperty); }
            // The default must be a double literal (2.0), not 2. Register rejects a default whose
            // type differs from the property type.
            set { SetValue(RegionThicknessProperty, value); }
        }

        /// <summary>
        /// The View-Port rectangle
        /// </summary>
        public Rect Region
        {
            // No default is registered, so the value starts as all-zero Rect. That is not
            // Rect.Empty, so the IsEmpty check in UserRegion.Update passes for it.
            get { return (Rect)GetValue(RegionProperty); }
            // Rect is a struct, so editing a copy raises no change. Callers copy it, modify the
            // copy and assign the whole value back. UserRegion's drag handlers do this.
            set { SetValue(RegionProperty, value); }
        }
        /// <summary>
        /// Static callbacks cannot be virtual, so this forwards to the instance method so
        /// subclasses can override it. d is always the instance whose Region changed.
        /// </summary>
        private static void OnRegionChangedStatic(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((HistoryRegionControl)d).OnRegionChanged(d, e);
        }

        /// <summary>
        /// This flag determines if the movement of the View-Port rectangle should be smooth or immediate
        /// </summary>
        public bool Smoothable
        {
            get { return (bool)GetValue(SmoothableProperty); }
            // No change callback is registered, so toggling this only takes effect at the next
            // Region change or Update call.
            set { SetValue(SmoothableProperty, value); }
        }

        /// <summary>
        /// This flag determines whether the region can be locked or not
        /// </summary>
        public bool Lockable
        {
            get { return (bool)GetValue(LockableProperty); }
            // In UserRegion this gates dragging, resizing and lock toggling. When it is false,
            // touches fall through unhandled.
            set { SetValue(LockableProperty, value); }
        }

        /// <summary>
        /// The flag that determines whether the View-Port rectangle is locked or not
        /// Locking it makes it unresponsive to changes, mainly used for editing purposes
        /// </summary>
        public bool Locked
        {
            get { return (bool)GetValue(LockedProperty); }
            // WPF raises the change callback only when the value actually differs, so assigning
            // true twice runs OnLockedChanged once.
            set { SetValue(LockedProperty, value); }
        }
        /// <summary>
        /// Static callbacks cannot be virtual, so this forwards to the overridable instance handler
        /// on the same object.
        /// </summary>
        private static void OnLockedChangedStatic(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((HistoryRegionControl)d).OnLockedChanged(d, e);
        }

        /// <summary>
        /// The opacity the element should target when it becomes visible
        /// This is needed because the fade in and out is handled by xaml animations
        /// but the visibility is set to collapsed when the elements aren't shown
        /// </summary>
        public double TargetOpacity
        {
            get { return (double)GetValue(TargetOpacityProperty); }
            set { SetValue(TargetOpacityProperty, value); }
        }

        /// <summary>
        /// Checks whether the element was visible before it was hidden lastly
        /// </summary>
        public bool WasVisibleBeforeHiding { get; set; }

        /// <summary>
        /// The action to be performed when the region changed, usually overriden in the implementing class
        /// </summary>
        protected virtual void OnRegionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// The action to be performed when the locked attribute changed, usually overriden in the implementing class
        /// </summary>
        protected virtual void OnLockedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Updates the visual appearance of the UIElement, usually overriden in the implementing class
        /// </summary>
        public virtual void Update()
        {
        }
    }
}
