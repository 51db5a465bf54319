/*
 * Hosts two kinds of history overlays on top of the ink canvas. Region controls live in one
 * persistent child Canvas. Per-user HistoryStep controls are added directly as visual children,
 * with at most one per user. Region controls are added once and then toggled between shown and
 * hidden, while steps are added and removed. A 50 ms timer, started when a region is shown, asks
 * each UserRegion child to update.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using System.Windows.Threading;

using InputFramework;
using InputFramework.WPFDevices;
using Microsoft.Surface.Presentation;
using Microsoft.Surface.Presentation.Controls;

using InputFramework.MultiUserControls;
using InputFramework.MultiUserControls.Utilities;
using InputFramework.MultiUserControls.AnyUndo;
using InputFramework.MultiUserControls.Controls;
using InputFramework.MultiUserControls.Collaboration;
using InputFramework.MultiUserControls.Ink;
using Qualadex.UndoRedo.Visualization;

namespace Qualadex.UndoRedo.Visualization
{
    public class HistoryVisualizationAdorner : InkCanvasAdorner
    {
        private Canvas _regionalUndoVizContainer;
        /// <summary>
        /// Ticks every 50 ms to refresh region overlays. ShowUndoVisualization starts it and
        /// ClearUndoVisualizations stops it.
        /// </summary>
        private DispatcherTimer _dispatcher = new DispatcherTimer();
        public HistoryVisualizationAdorner(InputFramework.MultiUserControls.Controls.InkCanvas adornedElement)
            : base(adornedElement)
        {
            // Get the style
            Style newStyle = Application.Current.Resources[this.GetType().Name] as Style;
            // If the application resources hold a Style keyed by the class name, it styles the
            // adorner; otherwise the default style stays.
            if (newStyle != null)
                this.Style = newStyle;

            // Initialize the dispatcher
            _dispatcher = new DispatcherTimer();
            _dispatcher.Interval = TimeSpan.FromMilliseconds(50);
            _dispatcher.Tick += new System.EventHandler(OnTimerTick);

            // Create the persistent visual containers
            _regionalUndoVizContainer = new Canvas();
            // Without clipping, region controls can draw beyond the container's own bounds.
            _regionalUndoVizContainer.ClipToBounds = false;

            // Append to the visual children
            this.VisualChildren.Add(_regionalUndoVizContainer);
        }

        // ======================= Properties ======================== //
        #region Properties
        public double RegionThickness
        {
            get { return (double)GetValue(RegionThicknessProperty); }
            set { SetValue(RegionThicknessProperty, value); }
        }
        /// <summary>
        /// Registered without metadata, so it defaults to 0.0 and has no change callback.
        /// </summary>
        public static readonly DependencyProperty RegionThicknessProperty =
            DependencyProperty.Register("RegionThickness", typeof(double), typeof(HistoryVisualizationAdorner), null);
        #endregion



        /// <summary>
        /// Measures every child against the full available size and claims all of that size for the
        /// adorner.
        /// </summary>
        protected override Size MeasureOverride(Size constraint)
        {
            foreach (UIElement element in this.VisualChildren)
            {
                if (element is UserRegion)
                {
                    ((UserRegion)element).Measure(constraint);
                }
                else
                {
                    element.Measure(constraint);
                }
            }
            return constraint;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            foreach (UIElement element in this.VisualChildren)
            {
                // Every child is placed at the adorner's origin at its current RenderSize, so all
                // overlays share one coordinate frame.
                element.Arrange(new Rect(0, 0, element.RenderSize.Width, element.RenderSize.Height));
            }
            return finalSize;
        }

        // ========================= Undo Region Visualization =============================== //
        #region Undo Region Visualization
        public void ShowUndoVisualization(HistoryRegionControl viz)
        {
            // Adding happens only once: a control already in the container is kept, so hiding it
            // and showing it again reuses the same instance.
            if (!_regionalUndoVizContainer.Children.Contains(viz))
                _regionalUndoVizContainer.Children.Add(viz);

            // Precondition
            if (viz.Visibility == System.Windows.Visibility.Visible)
                return;

            // Make the control visible
            viz.Visibility = Visibility.Visible;

            // Fade in
            if (viz.Opacity == 0)
                FadeOpacity(viz, 0, viz.TargetOpacity, TimeSpan.FromMilliseconds(300));

            // Update the visualization
            viz.Update();

            // Refresh
            InvalidateMeasure();
            InvalidateVisual();

            // Start the dispatcher on demand
            if (_regionalUndoVizContainer.Children.Count > 0)
                _dispatcher.Start();
        }
        /// <summary>
        /// Only hides the control: it stays in the container with Opacity 0, which lets
        /// ShowUndoVisualization fade it back to TargetOpacity. WasVisibleBeforeHiding records
        /// whether it was on screen at the moment it was hidden.
        /// </summary>
        public void HideUndoVisualization(HistoryRegionControl viz)
        {
            // Check if the control was visible before it was hidden
            if (viz.Visibility == System.Windows.Visibility.Visible)
                viz.WasVisibleBeforeHiding = true;
            else
                viz.WasVisibleBeforeHiding = false;

            viz.Opacity = 0;
            viz.Visibility = Visibility.Hidden;


            // Stop the dispatcher when no undo regions are visible anymore
            if (_regionalUndoVizContainer.Children.Count == 0)
                _dispatcher.Stop();
        }
        /// <summary>
        /// Records each region's visibility the way HideUndoVisualization does, then empties the
        /// container. A later ShowUndoVisualization therefore has to add each control again.
        /// </summary>
        public void ClearUndoVisualizations()
        {            
            foreach (UIElement element in _regionalUndoVizContainer.Children)
            {
                HistoryRegionControl viz = (element as HistoryRegionControl);
                if (element != null && viz != null)
                {
                    // Check if the control was visible before it was hidden
                    if (viz.Visibility == System.Windows.Visibility.Visible)
                        viz.WasVisibleBeforeHiding = true;
                    else
                        viz.WasVisibleBeforeHiding = false;
                }
            }
            _regionalUndoVizContainer.Children.Clear();

            // Stop the dispatcher since it is no longer needed (there are no undo regions anymore).
            _dispatcher.Stop();
        }
        #endregion

        // ========================= Undo Step Visualization =============================== //
        #region Undo Step Visualization
        Dictionary<InteractingUser, HistoryStep> _currentSteps = new Dictionary<InteractingUser, HistoryStep>();
        /// <summary>
        /// Visualize an undo step for the given user.
        /// </summary>
        public void ShowStep(InteractingUser device, HistoryStep step)
        {
            // Prepare the undo step for showing visualization
            if (_currentSteps.ContainsKey(device))
                RemoveStep(device);

            // Any earlier step for this user has been removed by now, so the user has no entry and
            // Dictionary.Add will not throw on a duplicate key. The new step then fades from 0 to
            // half opacity over 300 ms.
            VisualChildren.Add(step);
            _currentSteps.Add(device, step);

            // Fade in
            FadeOpacity(step, 0, 0.5, TimeSpan.FromMilliseconds(300));

            // Refresh the layout
            InvalidateMeasure();
            InvalidateVisual();
        }
        /// <summary>
        /// Remove the undo step visualizations for the given device
        /// </summary>
        public void RemoveStep(InteractingUser device)
        {
            // A user without a step is ignored here, and Dictionary.Remove then just returns
            // false.
            if (_currentSteps.ContainsKey(device))
                VisualChildren.Remove(_currentSteps[device]);

            _currentSteps.Remove(device);
        }
        /// <summary>
        /// Clears all visualizations for the next undo/redo step
        /// </summary>
        public void ClearSteps()
        {
            // Takes every user's step out of the visual tree before the lookup is emptied.
            foreach (HistoryStep control in _currentSteps.Values)
            {
                VisualChildren.Remove(control);
            }
            _currentSteps.Clear();
        }
        #endregion

            // ======================= Common Methods ======================== //
        #region Common Methods
        /// <summary>
        /// Fades in/out a control
        /// </summary>
        private void FadeOpacity(FrameworkElement control, double from, double to, TimeSpan duration)
        {
            // The adorner itself is made visible first, because a child of a hidden adorner would
            // not show.
            this.Visibility = System.Windows.Visibility.Visible;

            DoubleAnimation fadeIn = new DoubleAnimation
            {
                From = from,
                To = to,
                Duration = duration
            };

            Storyboard sb = new Storyboard();
            sb.Children.Add(fadeIn);
            // Canvas.OpacityProperty is the inherited UIElement.OpacityProperty, so any
            // FrameworkElement can be targeted. Begin(control) runs the storyboard on that
            // control.
            Storyboard.SetTargetProperty(fadeIn, new PropertyPath(Canvas.OpacityProperty));
            sb.Begin(control);
        }

        /// <summary>
        /// Animates from, then to, then back to from over twice the duration. With 300 ms, the peak
        /// is reached at 300 ms and the return ends at 600 ms.
        /// </summary>
        private void FlashOpacity(FrameworkElement control, double from, double to, TimeSpan duration)
        {
            this.Visibility = System.Windows.Visibility.Visible;

            // Prepare the animation
            DoubleAnimationUsingKeyFrames anim = new DoubleAnimationUsingKeyFrames();

            // Fade in
            anim.KeyFrames.Add(new LinearDoubleKeyFrame()
            {
                Value = from,
                KeyTime = TimeSpan.FromMilliseconds(0)
            });
            anim.KeyFrames.Add(new LinearDoubleKeyFrame()
            {
                Value = to,
                KeyTime = duration
            });
            anim.KeyFrames.Add(new LinearDoubleKeyFrame()
            {
                Value = from,
                KeyTime = duration + duration
            });

            Storyboard sb = new Storyboard();
            sb.Children.Add(anim);
            Storyboard.SetTargetProperty(anim, new PropertyPath(Canvas.OpacityProperty));
            sb.Begin(control);
        }

        /// <summary>
        /// Invoked every tick of the dispatcher
        /// </summary>
        private void OnTimerTick(object sender, EventArgs e)
        {
            // Calls Update on each child of the region container that is a UserRegion; other
            // children are skipped.
            foreach (UIElement element in _regionalUndoVizContainer.Children)
            {
                if (element is UserRegion)
                {
                    ((UserRegion)element).Update();
                }
            }
        }
        #endregion
    }
}
