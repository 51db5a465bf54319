/*
 * Shows a single page full-size and lets the user pan and pinch-zoom it with touch, swipe with
 * three fingers to the neighbouring page, or tap to go back. ManipulationStarted records the start
 * point and caches the view box as a bitmap. ManipulationDelta applies scale and translation to
 * the outer grid's MatrixTransform. ManipulationCompleted then adjusts that matrix, using the
 * Measures returned by CalculateVisibleMeasures, so the content is either centered or has an edge
 * pulled to the panel edge. _isSwipeManipulation carries a swipe from the delta handler to the
 * completed handler. The visual-state handlers switch bitmap caching on around show and hide
 * animations and raise SwitchedToVisibleState once per entry into the Visible state.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using InputFramework.WPFDevices.PreProcessing;
using System.Linq;
using Paper.ViewModel;
using System.Windows.Media.Animation;
using InputFramework.MultiUserControls.Ink;
using InputFramework.MultiUserControls.Ink.Tools.Select;
using System.Windows.Media;

namespace Paper.View
{
  /// <summary>
  /// Interaction logic for SinglePagePanel.xaml
  /// </summary>
  public partial class SinglePagePanel : UserControl, IItemPanel
  {
    public bool IsTemporary { get; set; }
    public bool IsActive { get; set; }
    public event EventHandler SwitchedToVisibleState;

    /// <summary>
    /// Starts armed, so the first arrival in Visible raises the event. It is cleared when the event
    /// is raised and re-armed by OnVisualStateChanging when a new Visible transition begins.
    /// </summary>
    private bool _raiseSwitchToVisible = true;
    /// <summary>
    /// All three conditions must hold. With no subscriber the flag stays armed, so a later
    /// subscriber can still be notified on the next completed show animation.
    /// </summary>
    private void RaiseSwitchedToVisibleState(Object sender, EventArgs args)
    {
      if (_raiseSwitchToVisible
        && VisibilityState.CurrentState == Visible
        && SwitchedToVisibleState != null)
      {
        _raiseSwitchToVisible = false;
        SwitchedToVisibleState(this, EventArgs.Empty);
      }
    }

    public SinglePagePanel()
    {
      InitializeComponent();

      AddHandler(PreProcessor.SingleTapEvent, new PreProcessor.SingleTapRoutedEventHandler(OnTap));
      uxManipulationBaseGrid.ManipulationDelta += StreamingPage_ManipulationDelta;
      uxManipulationBaseGrid.ManipulationInertiaStarting += StreamingPage_ManipulationInertiaStarting;
      uxManipulationBaseGrid.ManipulationCompleted += StreamingPage_ManipulationCompleted;
      uxManipulationBaseGrid.ManipulationStarted += uxManipulationBaseGrid_ManipulationStarted;
    }

    Point _initialPoint;
    /// <summary>
    /// _initialPoint is in the same coordinates as later ManipulationOrigin values, which the delta
    /// handler compares against it to measure swipe distance.
    /// </summary>
    void uxManipulationBaseGrid_ManipulationStarted(object sender, ManipulationStartedEventArgs e)
    {
      _initialPoint = e.ManipulationOrigin;
      this.uxViewBox.CacheMode = new System.Windows.Media.BitmapCache();
    }

    /// <summary>
    /// The cases are tried in order. Zoomed out below the original size resets to identity. A swipe
    /// resets and clears the flag. Content with a gap on every side, or content that fits, is
    /// centered. Otherwise each axis is snapped separately.
    /// </summary>
    void StreamingPage_ManipulationCompleted(object sender, ManipulationCompletedEventArgs e)
    {
      FrameworkElement container = e.ManipulationContainer as FrameworkElement;
      FrameworkElement element = uxItemOutterGrid;
      Matrix matrix = ((MatrixTransform)uxItemOutterGrid.RenderTransform).Matrix;

      Measures visibleMeasures = CalculateVisibleMeasures(uxItemOutterGrid, this);

      // M11 is the horizontal scale factor, so a value below 1.0 means the content was pinched
      // smaller than its original size.
      if (matrix.M11 < 1.0)
      {
        ResetZoomToCenter();
        return;
      }
      else if (_isSwipeManipulation)
      {
        ResetZoomToCenter();
        _isSwipeManipulation = false;
        return;
      }
      else if (visibleMeasures.AreSpacesAllNotEmpty() || IsElementFittingInContainer(uxItemOutterGrid, this))
      {
        Point offsetToCenter = CalculateOffsetToCenter(uxItemOutterGrid, e.ManipulationContainer);

        matrix.Translate(offsetToCenter.X, offsetToCenter.Y);
      }
      else
      {
        // outterCGrid is the outer grid's bounds in container coordinates. posOfIcon is the
        // horizontal distance from the outer grid's left edge to the view box's left edge.
        // Subtracting it twice removes a margin of that size from both sides before comparing
        // widths with the panel.
        Rect outterCGrid = element.TransformToAncestor(container).TransformBounds(new Rect(new Size(element.ActualWidth, element.ActualHeight)));
        Point viewBoxPosition = uxViewBox.TranslatePoint(new Point(0, 0), this);
        Double posOfIcon = viewBoxPosition.X - outterCGrid.X;
        // Top is tested before bottom, so at most one vertical correction applies. Example:
        // TopSpace 40 with content 900 high in a 700-high panel translates Y by -40, closing the
        // gap above. Content shorter than the panel is centered vertically instead.
        if (visibleMeasures.TopSpace > 0)
        {
          if (outterCGrid.Height > this.ActualHeight)
          {
            matrix.Translate(0, -visibleMeasures.TopSpace);
          }
          else
          {
            Point offsetToCenter = CalculateOffsetToCenter(uxItemOutterGrid, e.ManipulationContainer);

            matrix.Translate(0, offsetToCenter.Y);
          }
        }
        else if (visibleMeasures.BottomSpace > 0)
        {
          if (outterCGrid.Height > this.ActualHeight)
          {
            matrix.Translate(0, visibleMeasures.BottomSpace);
          }
          else
          {
            Point offsetToCenter = CalculateOffsetToCenter(uxItemOutterGrid, e.ManipulationContainer);

            matrix.Translate(0, offsetToCenter.Y);
          }
        }

        // Right is tested before left, so at most one horizontal correction applies. A right gap
        // translates by +RightSpace and a left gap by -LeftSpace; content narrower than the panel
        // is centered horizontally.
        if (visibleMeasures.RightSpace > 0)
        {
          if ((outterCGrid.Width - posOfIcon * 2) > this.ActualWidth)
          {
            matrix.Translate(visibleMeasures.RightSpace, 0);
          }
          else
          {
            Point offsetToCenter = CalculateOffsetToCenter(uxItemOutterGrid, e.ManipulationContainer);

            matrix.Translate(offsetToCenter.X, 0);
          }
        }
        else if (visibleMeasures.LeftSpace > 0)
        {
          if ((outterCGrid.Width - posOfIcon * 2) > this.ActualWidth)
          {
            matrix.Translate(-visibleMeasures.LeftSpace, 0);
          }
          else
          {
            matrix.Translate(CalculateOffsetToCenter(uxItemOutterGrid, e.ManipulationContainer).X, 0);
          }
        }
      }
      // Matrix is a struct, so the edits above only changed a local copy and must be written back
      // through a new MatrixTransform.
      uxItemOutterGrid.RenderTransform = new MatrixTransform(matrix);
      uxViewBox.CacheMode = null;
      e.Handled = true;
    }

    public void ResetZoomToCenter()
    {
      // The identity matrix means scale 1 and no offset.
      uxItemOutterGrid.RenderTransform = new System.Windows.Media.MatrixTransform(new System.Windows.Media.Matrix());
    }

    public void SwipeInLeftToCenter()
    {
      // Negating the base grid's X position in root coordinates and subtracting its width makes
      // the animation start just past the left edge. The zoom reset happens immediately, not when
      // the 0.2 s slide ends.
      double animationStart = -this.uxManipulationBaseGrid.TranslatePoint(new Point(0, 0), null).X - this.uxManipulationBaseGrid.ActualWidth;
      DoubleAnimation slideInFromLeft = new DoubleAnimation() { From = animationStart, To = 0.0 };
      slideInFromLeft.Duration = TimeSpan.FromSeconds(0.2);
      GridTranslateTrans.BeginAnimation(TranslateTransform.XProperty, slideInFromLeft);
      ResetZoomToCenter();
    }

    public void SwipeInRightToCenter()
    {
      // Starts one panel width to the right, so the page slides in from the right edge.
      DoubleAnimation slideInFromRight = new DoubleAnimation() { From = this.ActualWidth, To = 0.0 };
      slideInFromRight.Duration = TimeSpan.FromSeconds(0.2);
      GridTranslateTrans.BeginAnimation(TranslateTransform.XProperty, slideInFromRight);
      ResetZoomToCenter();
    }

    void StreamingPage_ManipulationInertiaStarting(object sender, ManipulationInertiaStartingEventArgs e)
    {
      // WPF measures these decelerations in device-independent units per millisecond squared.
      e.TranslationBehavior.DesiredDeceleration = 0.01;
      e.ExpansionBehavior.DesiredDeceleration = 0.01;
    }

    bool _isSwipeManipulation;
    /// <summary>
    /// Single-finger manipulations change nothing here. With more than one finger, a three-finger
    /// horizontal move of 300 units triggers page navigation. An active ink selection on any device
    /// aborts the handler before the transform changes. Otherwise every device's current tool
    /// action is cancelled, and then the content is scaled (not during a swipe) and translated.
    /// </summary>
    private void StreamingPage_ManipulationDelta(object sender, ManipulationDeltaEventArgs e)
    {
      bool isSwipeGesture = false;

      // Converting the origin into panel coordinates lets any point outside the panel bounds end
      // the manipulation at once.
      Point currPos = uxManipulationBaseGrid.TranslatePoint(e.ManipulationOrigin, this);
      if (currPos.X >= this.ActualWidth
        || currPos.X < 0
        || currPos.Y >= this.ActualHeight
        || currPos.Y < 0)
      {
        e.Complete();
        return;
      }
     
      if (e.Manipulators.Count() > 1)
      {
        if (e.Manipulators.Count() == 3)
        {
          isSwipeGesture = true;

          Point p = e.ManipulationOrigin;
          // Example: a start X of 100 and a current X of 420 differ by 320, which is at least 300,
          // so the next page is opened. Moving left by more than 300 opens the previous page.
          if (p.X - _initialPoint.X >= 300)
          {
            
            (Application.Current.MainWindow as MainWindow).NavigationHelper.NavigateToNextPage(this.uxStreamingPage.Page, this, true);
            _isSwipeManipulation = true;
            e.Complete();
          }
          else if (p.X < _initialPoint.X - 300)
          {
            (Application.Current.MainWindow as MainWindow).NavigationHelper.NavigateToPrevPage(this.uxStreamingPage.Page, this, true);
            _isSwipeManipulation = true;
            e.Complete();
          }
        }

        // Returning here leaves any existing ink selection untouched and skips both the cancel and
        // the transform.
        foreach (InkInputDevice device in (Application.Current.MainWindow as MainWindow).InkInputManager.Devices)
        {
          if (device.ActiveTool is SelectTool
            && (device.ActiveTool as SelectTool).VM != null)
          {
            SelectionAdornerViewModel adVm = (device.ActiveTool as SelectTool).VM;
            if (adVm != null
              && adVm.InkSelection != null
              && adVm.InkSelection.Count() > 0)
            {
              return;
            }
          }
        }

        // cancle the current action on any device ...
        foreach (InkInputDevice device in (Application.Current.MainWindow as MainWindow).InkInputManager.Devices)
        {
          device.ActiveTool.CancelAction();
        }

        Matrix matrix = ((MatrixTransform)uxItemOutterGrid.RenderTransform).Matrix;
        if (!isSwipeGesture)
        {
          // Enlarging is allowed only while the scale is below 3, but shrinking deltas always
          // apply. Example: at scale 2.9 a delta of 1.1 gives 3.19, after which further enlarging
          // is refused. Both axes use Scale.X, so zoom stays uniform around the gesture origin.
          if (matrix.M11 < 3 || (e.DeltaManipulation.Scale.X) < 1)
          {
            matrix.ScaleAt(e.DeltaManipulation.Scale.X, e.DeltaManipulation.Scale.X, e.ManipulationOrigin.X, e.ManipulationOrigin.Y);
          }
        }

        matrix.Translate(e.DeltaManipulation.Translation.X, e.DeltaManipulation.Translation.Y);

        uxItemOutterGrid.RenderTransform = new MatrixTransform(matrix);
        e.Handled = true;
      }
    }

    /// <summary>
    /// Returns the translation that moves the element's transformed bounds to the container's
    /// center: half the container size minus half the bounds, minus the current top-left. Example:
    /// container 800 wide, bounds 1000 wide at X -150 gives a target X of -100, so the offset is
    /// 50.
    /// </summary>
    private Point CalculateOffsetToCenter(UIElement element, IInputElement container)
    {
      FrameworkElement el = element as FrameworkElement;
      FrameworkElement cont = container as FrameworkElement;
      Rect b = el.TransformToAncestor(cont).TransformBounds(new Rect(new Size(el.ActualWidth, el.ActualHeight)));
      Point t1 = el.TranslatePoint(new Point(0.0, 0.0), cont);

      Point finalOffset = new Point(cont.ActualWidth / 2 - (b.Width / 2), cont.ActualHeight / 2 - (b.Height / 2));

      return new Point(finalOffset.X - t1.X, finalOffset.Y - t1.Y);
    }

    /// <summary>
    /// Measures uxViewBox regardless of the element argument, and returns its visible size plus the
    /// empty gap on each side, in container coordinates. Example: container 800 wide with the view
    /// box 1000 wide at X -300 gives visible width 700 and RightSpace 100. An edge that overflows
    /// the container gets a gap of 0.
    /// </summary>
    private Measures CalculateVisibleMeasures(UIElement element, IInputElement container)
    {
      Double visibleWidth = 0;
      Double visibleHeight = 0;
      Double top = 0;
      Double down = 0;
      Double left = 0;
      Double right = 0;

      FrameworkElement cont = container as FrameworkElement;

      FrameworkElement el = this.uxViewBox;

      Rect b = el.TransformToAncestor(cont).TransformBounds(new Rect(new Size(el.ActualWidth, el.ActualHeight)));
      Point t1 = this.uxViewBox.TranslatePoint(new Point(0.0, 0.0), cont);

      Measures containerMeasures = new Measures(cont.ActualWidth, cont.ActualHeight);
      Measures elementMeasures = new Measures(b.Width, b.Height);

      if (t1.X < 0)
      {
        visibleWidth = elementMeasures.Width + t1.X;
        right = containerMeasures.Width - visibleWidth;
      }
      else if (t1.X + elementMeasures.Width < containerMeasures.Width)
      {
        visibleWidth = elementMeasures.Width;
        right = containerMeasures.Width - (t1.X + visibleWidth);
        left = t1.X;
      }
      else if (t1.X + elementMeasures.Width >= containerMeasures.Width)
      {
        visibleWidth = containerMeasures.Width - t1.X;
        left = t1.X;
      }

      if (t1.Y < 0)
      {
        visibleHeight = elementMeasures.Height + t1.Y;
        down = containerMeasures.Height - visibleHeight;
      }
      else if (t1.Y + elementMeasures.Height < containerMeasures.Height)
      {
        visibleHeight = elementMeasures.Height;
        down = containerMeasures.Height - (t1.Y + visibleHeight);
        top = t1.Y;
      }
      else if (t1.Y + elementMeasures.Height >= containerMeasures.Height)
      {
        visibleHeight = containerMeasures.Height - t1.Y;
        top = t1.Y;
      }


      // The view box can overflow both edges at once, making the visible part wider than the
      // container, so it is clamped. The gaps were computed before clamping and can then be
      // negative.
      if (visibleWidth > containerMeasures.Width)
      {
        visibleWidth = containerMeasures.Width;
      }

      if (visibleHeight > containerMeasures.Height)
      {
        visibleHeight = containerMeasures.Height;
      }

      return new Measures(visibleWidth, visibleHeight, top, down, left, right);
    }

    private bool IsElementFittingInContainer(UIElement element, IInputElement container)
    {
      FrameworkElement cont = container as FrameworkElement;
      FrameworkElement el = element as FrameworkElement;
      Rect b = el.TransformToAncestor(cont).TransformBounds(new Rect(new Size(el.ActualWidth, el.ActualHeight)));
      Point t1 = this.uxViewBox.TranslatePoint(new Point(0.0, 0.0), cont);

      Double posOfIcon = t1.X - b.X;

      // Both dimensions must be strictly smaller than the container; the width excludes the margin
      // on both sides.
      if ((b.Width - posOfIcon * 2) < cont.ActualWidth
        && b.Height < cont.ActualHeight)
      {
        return true;
      }

      return false;
    }

    public static readonly DependencyProperty PageProperty =
  DependencyProperty.Register("Page", typeof(PageViewModel), typeof(SinglePagePanel), new UIPropertyMetadata(null));

    public PageViewModel Page
    {
      get { return (PageViewModel)GetValue(PageProperty); }
      set { SetValue(PageProperty, value); }
    }

    public void Replay()
    {
      // Toggles the replay: a second call while replaying stops it. Without a Page nothing
      // happens.
      if (Page != null)
      {
        if (uxStreamingPage.IsReplaying)
        {
          uxStreamingPage.StopReplay();
        }
        else
        {
          uxStreamingPage.Replay();
        }
      }
    }

    private void OnTap(Object sender, SingleTapRoutedEventArgs args)
    {
      // Temporary panels return through a separate navigation path from normal ones.
      if (this.IsTemporary)
      {
        (Application.Current.MainWindow as MainWindow).NavigationHelper.NavigateBackFromTempSinglePagePanel(true);
      }
      else
      {
        (Application.Current.MainWindow as MainWindow).NavigationHelper.NavigateBackFromSinglePagePanel(true);
      }
    }

    public bool CanReplay()
    {
      if (Page == null)
      {
        return false;
      }
      return !Page.IsHidden;
    }

    public Boolean IsReplaying
    {
      get
      {
        if (Page != null)
        {
          return uxStreamingPage.IsReplaying;
        }
        return false;
      }
    }

    private void OnRotateIconTap(object sender, RoutedEventArgs e)
    {
      // Cycles 90, 180, 270, 360. A value of 360 is reset to 0 before adding, so the next tap
      // gives 90 and 0 is never stored again.
      if (Page.Orientation == 360)
      {
        Page.Orientation = 0;
      }
      Page.Orientation += 90;

      e.Handled = true;
    }

    private void OnShowIconTap(object sender, RoutedEventArgs e)
    {
      Page.IsHidden = !Page.IsHidden;

      e.Handled = true;
    }

    /// <summary>
    /// Re-arms SwitchedToVisibleState for each new Visible transition and caches the outer grid as
    /// a bitmap while the state animation runs.
    /// </summary>
    private void OnVisualStateChanging(object sender, VisualStateChangedEventArgs e)
    {
      if (e.NewState != e.OldState &&
          e.NewState == Visible)
      {
        _raiseSwitchToVisible = true;
      }

      if (uxItemOutterGrid.CacheMode == null)
      {
        this.uxItemOutterGrid.CacheMode = new BitmapCache();
      }
    }

    private void OnHiddenToVisbleAnimationCompleted(object sender, EventArgs e)
    {
      DisableCacheMode();

      RaiseSwitchedToVisibleState(this, e);
    }

    private void OnVisbleToHiddenAnimationCompleted(object sender, EventArgs e)
    {
      DisableCacheMode();
    }

    /// <summary>
    /// The cache removal is queued on the dispatcher, so it takes effect after the
    /// animation-completed handler returns rather than inside it.
    /// </summary>
    private void DisableCacheMode()
    {
      if (uxItemOutterGrid.CacheMode != null)
      {
        this.Dispatcher.BeginInvoke(new Action(() =>
        {
          this.uxItemOutterGrid.CacheMode = null;
        }));
      }
    }
  }

  /// <summary>
  /// Holds a visible size and the empty space on each side of the view box, as computed by
  /// CalculateVisibleMeasures.
  /// </summary>
  internal class Measures
  {
    public Double Height { get; set; }
    public Double Width { get; set; }
    public Double TopSpace { get; set; }
    public Double BottomSpace { get; set; }
    public Double LeftSpace { get; set; }
    public Double RightSpace { get; set; }

    public Measures(Double width, Double height, Double topSpace, Double bottomSpace, Double leftSpace, Double rightSpace)
    {
      this.Width = width;
      this.Height = height;
      this.TopSpace = topSpace;
      this.BottomSpace = bottomSpace;
      this.LeftSpace = leftSpace;
      this.RightSpace = rightSpace;
    }

    public Measures(Double width, Double height)
    {
      this.Width = width;
      this.Height = height;
      this.TopSpace = 0;
      this.BottomSpace = 0;
      this.LeftSpace = 0;
      this.RightSpace = 0;
    }

    public override string ToString()
    {
      return Width.ToString() + "/" + Height.ToString() + " -- Space: "
        + LeftSpace.ToString() + " - " + TopSpace.ToString() + " - " + RightSpace.ToString() + " - " + BottomSpace.ToString();
    }

    /// <summary>
    /// Any non-zero value counts, negative gaps included, so every side must differ from zero for
    /// this to return true.
    /// </summary>
    public Boolean AreSpacesAllNotEmpty()
    {
      if (this.TopSpace != 0
        && this.BottomSpace != 0
        && this.LeftSpace != 0
        && this.RightSpace != 0)
      {
        return true;
      }
      return false;
    }
  }
}
