using Pinboard.DataModel;
using Pinboard.Properties;
using Pinboard.Utilities;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Pinboard.View
{
    /// <summary>
    /// Interaction logic for ScaleContainer.xaml
    /// </summary>
    public partial class ScaleContainer : MetaContainer
    {
        public static readonly DependencyProperty ItemProperty = DependencyProperty.Register(
            "Item",
            typeof(ContentItem),
            typeof(ScaleContainer),
            new UIPropertyMetadata(null)
            );

        private Point _target;
        public ContentItem Item
        {
            get { return (ContentItem)GetValue(ItemProperty); }
            set { SetValue(ItemProperty, value); }
        }
        public bool Animated { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref = "ScaleContainer" /> class.
        /// </summary>
        /// <param name = "viewer">The viewer.</param>
        /// <param name = "startPosition">The start position.</param>
        /// <param name = "parentWidth">Width of the parent.</param>
        /// <param name = "parentHeight">Height of the parent.</param>
        public ScaleContainer(MetaViewer viewer, Point startPosition, double parentWidth, double parentHeight, Boolean animate)
        {
            Item = viewer.Item;
            Position = startPosition;

            InitializeComponent();

            MetaViewer = viewer;
            MetaViewer.MetaContainer = this;
            // A WPF element can have only one parent, so the viewer is detached first. This clears
            // every child of that panel, not just the viewer.
            if (MetaViewer.Parent is Panel)
            {
                (MetaViewer.Parent as Panel).Children.Clear();
            }
            uxPlaceholder.Children.Add(viewer);

            //set up animation
            Animated = animate;
            // Assigned after Animated is set, because the setter uses it to choose between sliding
            // and jumping.
            Target = new Point(0, 0);            
        }

        private Point Target
        {
            get { return _target; }
            set
            {
                _target = value;
                if (Animated)
                {
                    // Each assignment subscribes again. The tick handler unsubscribes once the
                    // target is reached.
                    GlobalTimer.Instance.TimerTick += OnTranslateClockElapsed;
                }
                else
                {
                    Position = _target;
                }
            }
        }

        private void OnTranslateClockElapsed(object sender, GlobalTimer.ElapsedTimeEventArgs e)
        {
            // proportion to create smooth deceleration
            Vector dif = Target - Position;
            // Each tick covers 20% of the remaining gap. From 100 px away the gaps are 80, 64,
            // 51.2 and so on, so reaching 0.0001 takes about 62 ticks.
            Position = Position + (dif * 0.2);

            // stop animating when target position is reached
            if ((Target - Position).Length < 0.0001)
            {
                // Snaps exactly onto the target so no residue is left.
                Position = new Point(Target.X, Target.Y);
                GlobalTimer.Instance.TimerTick -= OnTranslateClockElapsed;
            }
        }
    }
}
