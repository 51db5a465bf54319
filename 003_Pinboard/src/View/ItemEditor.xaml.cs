/*
 * Edits one pinboard item that holds ink strokes, text or a background image. It sizes a border
 * around whichever of these is shown and places the control panel at the border's right edge. On
 * load it tracks stroke changes, sizes the editor and, when the only stroke is a vertical line,
 * waits for the first typed text to start text entry. Open and Close drive the Opened and Closed
 * visual states, and Close waits for the Closed state through a TaskCompletionSource that the
 * CurrentStateChanged handler completes. Collected strokes are validated and scratch-out gestures
 * erase ink; when nothing is left, the item is removed with KillMeEvent inside a history batch.
 */
using InputFramework.MultiUserControls.Controls;
using InputFramework.MultiUserControls.Ink;
using InputFramework.MultiUserControls.Utilities;
using InputFramework.MultiUserControls.Utilities.InkAnalyzer;
using InputFramework.WPFDevices;
using PixelLab.Common;
using Pinboard.Undo;
using Pinboard.Utilities;
using System;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Pinboard.View
{
    public partial class ItemEditor : UserControl
    {
        /// <summary>
        /// Created by Close before each transition to Closed and completed by the
        /// CurrentStateChanged handler, so the await in Close ends when that state is reached.
        /// </summary>
        private TaskCompletionSource<object> _closeTcs;

        public ItemEditor()
        {
            InitializeComponent();

            Loaded += (_, __) =>
            {
                if (uxInkCanvas.Strokes != null)
                {
                    uxInkCanvas.Strokes.CollectionChanged += OnStrokeCollectionChanged;
                }

                if (uxInkCanvas.IsVisible)
                {
                    UpdateEditorSize();

                    // Focus() is evaluated last, only after the stroke checks pass, and the
                    // one-shot text hook is attached only when focus succeeded.
                    if (uxInkCanvas.Strokes?.Count == 1 &&
                        SimpleInkGestureInterpreter.IsVerticalLine(uxInkCanvas.Strokes[0]) &&
                        Focus())
                    {
                        TextInput += OnTextInput;
                    }
                }

                if (uxTextBox.IsVisible)
                {
                    TrySetFocus();
                }
            };

            // Before load, the Loaded handler does the first sizing, so visibility changes only
            // resize once the control is loaded.
            uxInkCanvas.IsVisibleChanged += (_, __) =>
            {
                if (IsLoaded)
                {
                    UpdateEditorSize();
                }
            };

            uxTextBox.IsVisibleChanged += (_, __) =>
            {
                if (IsLoaded && uxTextBox.IsVisible)
                {
                    UpdateControlPosition();
                }

                TrySetFocus();
            };

            uxTextBox.SizeChanged += (_, __) => UpdateControlPosition();

            VisualStateGroup.CurrentStateChanged += (s, a) =>
            {
                if (a.NewState == Closed)
                {
                    _closeTcs?.TrySetResult(true);
                }
            };

            uxBackgroundImagePresenter.SizeChanged += (_, __) => UpdateEditorSize();
        }

        /// <summary>
        /// When the control is already loaded, the handler runs at once; otherwise it waits for
        /// Loaded. Either way it detaches itself, so each Open call changes state at most once.
        /// </summary>
        public void Open(bool useTransitions)
        {
            if (IsLoaded)
            {
                EditorLoaded(this, EventArgs.Empty);
                return;
            }

            void EditorLoaded(object sender, EventArgs args)
            {
                // The state change and panel opening are queued on the dispatcher instead of
                // running inline.
                Dispatcher.InvokeAsync(() =>
                {
                    VisualStateManager.GoToElementState(uxRoot, Opened.Name, useTransitions);
                    uxControlPanel.Open();
                });
                Loaded -= EditorLoaded;
            }

            Loaded += EditorLoaded;
        }

        public async Task Close(bool useTransitions)
        {
            // An editor with no strokes and no image removes its item before closing. If Strokes
            // is null, the lifted comparison is false and nothing is removed.
            if (uxInkCanvas?.Strokes?.Count == 0 && !uxBackgroundImagePresenter.IsVisible)
            {
                HistoryManager.Instance.BeginBatch(UserContext.CurrentUser);
                RaiseEvent(new RoutedEventArgs(MetaViewer.KillMeEvent));
                HistoryManager.Instance.EndBatch(UserContext.CurrentUser);
            }

            uxControlPanel?.Close();
            if (VisualStateGroup.CurrentState != Closed)
            {
                _closeTcs = new TaskCompletionSource<object>();
                // No wait happens when GoToElementState reports failure.
                if (VisualStateManager.GoToElementState(uxRoot, Closed.Name, useTransitions))
                {
                    var timeout = ((VisualTransition)VisualStateGroup.Transitions[0]).GeneratedDuration.TimeSpan;
                    // The timeout is four times the first transition's generated duration, for
                    // example 250 ms becomes 1 s. If the state change is never reported, Close
                    // still returns.
                    timeout = TimeSpan.FromMilliseconds(timeout.TotalMilliseconds * 4);
                    await Task.WhenAny(_closeTcs.Task, Task.Delay(timeout));
                }
            }
        }

        private void OnStrokeCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Any stroke change cancels the pending first-keystroke hook from the Loaded handler.
            TextInput -= OnTextInput;
            // Only the first added item is checked. A stroke still being collected gets a
            // BoundsChanged listener so the border grows with the pen.
            if (e.Action == NotifyCollectionChangedAction.Add && e.NewItems != null && e.NewItems.Count > 0 &&
                e.NewItems[0] as Stroke is { IsCollecting: true } collectingStroke)
            {
                collectingStroke.BoundsChanged += OnStrokeBoundsChanged;
            }
        }

        private void OnStrokeBoundsChanged(object sender, EventArgs e)
        {
            UpdateEditorSize();
        }

        private void UpdateEditorSize()
        {
            Rect sizeRect = default(Rect);

            // Sizing follows a fixed priority: a visible text box with valid size first, then a
            // background image, then ink bounds.
            if (uxTextBox.IsVisible && GeoHelper.IsValid(uxTextBox.ActualWidth) && GeoHelper.IsValid(uxTextBox.ActualHeight))
            {
                sizeRect.Width = uxTextBox.ActualWidth;
                sizeRect.Height = uxTextBox.ActualHeight;
                sizeRect = sizeRect.Enlarge(InkAndTextViewModel.TextEditEnlargingMargin);
            }
            else if (DataContext is InkAndTextViewModel { HasBackgroundImage: true })
            {
                sizeRect = new Rect(uxBackgroundImagePresenter.RenderSize);
                // Image and ink bounds are mapped into uxRoot coordinates so the border set
                // through Canvas.SetLeft and SetTop lines up with them.
                sizeRect = uxBackgroundImagePresenter.TransformToVisual(uxRoot).TransformBounds(sizeRect);
            }
            else if (uxInkCanvas.Strokes?.Count > 0)
            {
                sizeRect = uxInkCanvas.Strokes.GetBounds().Enlarge(InkAndTextViewModel.InkEditEnlargingMargin);
                sizeRect = uxInkCanvas.TransformToVisual(uxRoot).TransformBounds(sizeRect);
            }

            if (!sizeRect.IsEmpty)
            {
                uxBorder.Width = sizeRect.Width;
                uxBorder.Height = sizeRect.Height;
                Canvas.SetLeft(uxBorder, sizeRect.Left);
                Canvas.SetTop(uxBorder, sizeRect.Top);
                UpdateControlPosition();
            }
        }

        private void UpdateControlPosition()
        {
            double x, y;
            if (uxBorder.IsVisible)
            {
                // The panel sits at the border's right edge, halfway down. For example, Left 10,
                // Width 200, Top 20 and Height 100 give (210, 70).
                x = uxBorder.Width + Canvas.GetLeft(uxBorder);
                y = Canvas.GetTop(uxBorder) + (uxBorder.Height / 2);
            }
            else
            {
                // With no visible border, the position is taken relative to the text box alone.
                x = uxTextBox.ActualWidth;
                y = uxTextBox.ActualHeight / 2;
            }
            uxControlPanel.RenderTransform = new TranslateTransform(x, y);
        }

        private void OnStrokeCollected(object sender, StrokeCollectedEventArgs e)
        {
            if (uxInkCanvas.Strokes == null)
            {
                Trace.TraceWarning("We collected a stroke, but uxInkCanvas.Strokes is null");
                return;
            }

            if (e.Stroke.StylusPoints == null)
            {
                throw new ArgumentException("Strokes.StylusPoints is null");
            }

            // Because && binds tighter than ||, the stroke is removed when it is the only stroke
            // and fails the creation check, or whenever it fails the addition check.
            if (uxInkCanvas.Strokes.Count == 1 && !e.Stroke.IsValidForCreation() ||
                !e.Stroke.IsValidForAddition())
            {
                uxInkCanvas.Strokes.Remove(e.Stroke);
            }

            // A scratch-out only counts when at least one other stroke exists for it to erase.
            if (uxInkCanvas.Strokes.Count > 1 &&
                SimpleInkGestureInterpreter.IsScratchoutGesture(e.Stroke))
            {
                Telemetry.TelemetryHelper.Instance.TrackGestureEvent(Telemetry.GestureEvents.Gesture_Scratchout_Ink_In_Note);

                var strokesToDelete = new System.Collections.Generic.List<Stroke>();

                // The gesture's convex hull, offset by 2, forms the erase region. Any other stroke
                // with at least one point inside it is marked for deletion.
                var region = new PolygonRegion();
                region.AddPointRange(e.Stroke.StylusPoints.ToPointList());
                region = region.ConvexHull;
                region.Offset(2);

                foreach (var s in uxInkCanvas.Strokes)
                {
                    if (!s.Equals(e.Stroke))
                    {
                        foreach (var p in s.StylusPoints)
                        {
                            if (region.Inside(p.ToPoint()))
                            {
                                strokesToDelete.Add(s);
                                break;
                            }
                        }
                    }
                }

                // Strokes that cross the gesture are also marked, skipping those already listed so
                // none is added twice.
                foreach (var s in uxInkCanvas.Strokes)
                {
                    if (!s.Equals(e.Stroke) && !strokesToDelete.Contains(s) && s.GetIntersection(e.Stroke))
                    {
                        strokesToDelete.Add(s);
                    }
                }

                // Deletion happens after both scans, because removing items while enumerating
                // Strokes would break the foreach.
                uxInkCanvas.Strokes.Remove(e.Stroke);
                foreach (var s in strokesToDelete)
                {
                    uxInkCanvas.Strokes.Remove(s);
                }
            }

            // This runs after validation and scratch-out, so an erase that leaves no ink and no
            // image removes the whole item.
            if (uxInkCanvas.Strokes.Count == 0 && !uxBackgroundImagePresenter.IsVisible)
            {
                HistoryManager.Instance.BeginBatch(UserContext.CurrentUser);
                RaiseEvent(new RoutedEventArgs(MetaViewer.KillMeEvent));
                HistoryManager.Instance.EndBatch(UserContext.CurrentUser);
            }
        }

        private void OnControlPanelRemoveViewer(object sender, EventArgs e)
        {
            // The view model's RemoveItem command runs only when present. KillMeEvent is raised in
            // every case.
            if ((DataContext as InkAndTextViewModel)?.RemoveItem is ICommand removeCommand)
            {
                CommandHelper.ExecuteCommand(removeCommand,
                    new CommandParameterObject(UserContext.CurrentDevice), null);
            }

            HistoryManager.Instance.BeginBatch(UserContext.CurrentUser);
            RaiseEvent(new RoutedEventArgs(MetaViewer.KillMeEvent));
            HistoryManager.Instance.EndBatch(UserContext.CurrentUser);
        }

        private async void OnControlPanelFinishClicked(object sender, EventArgs e)
        {
            // The device is captured before the await and restored afterwards, so the exit command
            // gets the device that clicked Finish even if CurrentDevice changed while closing.
            var device = UserContext.CurrentDevice;

            await Close(true);
            UserContext.CurrentDevice = device;
            if (DataContext is InkAndTextViewModel { ExitEditMode: ICommand exitCommand })
            {
                CommandHelper.ExecuteCommand(exitCommand, new CommandParameterObject(UserContext.CurrentDevice));
            }

            HistoryManager.Instance.EndBatch(UserContext.CurrentUser);
        }

        private void TrySetFocus()
        {
            // A disabled editor never takes focus.
            if (!IsEnabled)
            {
                return;
            }

            if (uxTextBox.IsVisible && !uxTextBox.IsFocused)
            {
                uxTextBox.Focus();
                // The caret is moved to the end so typing appends to existing text.
                uxTextBox.CaretIndex = uxTextBox.Text.Length;
            }
        }

        /// <summary>
        /// This one-shot handler passes the typed text to StartEnteringText and then detaches, so
        /// only the first input starts text entry.
        /// </summary>
        private void OnTextInput(object sender, TextCompositionEventArgs e)
        {
            if (DataContext is InkAndTextViewModel { StartEnteringText: ICommand startEnteringCommand })
            {
                CommandHelper.ExecuteCommand(startEnteringCommand,
                    new CommandParameterObject(UserContext.CurrentDevice, null, e.Text));
            }

            TextInput -= OnTextInput;
        }

        /// <summary>
        /// A text box size change re-runs the full sizing, which also moves the control panel.
        /// </summary>
        private void OnTextBoxSizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateEditorSize();
        }
    }
}
