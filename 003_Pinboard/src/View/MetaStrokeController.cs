using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using InputFramework.MultiUserControls.Controls;
using InputFramework.MultiUserControls.Ink;
using InputFramework.MultiUserControls.Utilities.InkAnalyzer;
using InputFramework.WPFDevices;

namespace Pinboard.View
{
    /// <summary>
    /// Turns the strokes drawn on the wall's meta stroke canvas into gestures. A stroke that
    /// starts raises StrokeStarted and starts a possible lasso selection of its device; while it
    /// is drawn its points feed the lasso. When it ends: if it encircled items they become a
    /// selection (SelectionCreated); else a scratch-out raises ScratchOutGesture; else the stroke
    /// becomes new ink (CreateInkInput). A stroke a handler took is removed from the canvas.
    /// </summary>
    public class MetaStrokeController
    {
        private readonly InkCanvas _canvas;
        private readonly SelectionManager _selectionManager;
        private readonly Dictionary<Stroke, WPFTouchPointDevice> _strokeDevices = new Dictionary<Stroke, WPFTouchPointDevice>();

        public MetaStrokeController(InkCanvas canvas, SelectionManager selectionManager)
        {
            _canvas = canvas;
            _selectionManager = selectionManager;

            _canvas.Strokes.CollectionChanged += OnStrokesCollectionChanged;
            _canvas.StrokeCollected += OnStrokeCollected;
        }

        public event EventHandler<MetaStrokeEventArgs> StrokeStarted;

        public event EventHandler<MetaStrokeEventArgs> CreateInkInput;

        public event EventHandler<MetaStrokeScratchOutEventArgs> ScratchOutGesture;

        public event EventHandler SelectionCreated;

        private void OnStrokesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action != NotifyCollectionChangedAction.Add || e.NewItems == null)
            {
                return;
            }

            foreach (Stroke stroke in e.NewItems.OfType<Stroke>())
            {
                StrokeStarted?.Invoke(this, new MetaStrokeEventArgs(stroke, _canvas));

                var device = UserContext.CurrentDevice;
                if (device == null)
                {
                    continue;
                }

                _strokeDevices[stroke] = device;
                _selectionManager.StartPossibleSelection(device);
                AddLassoPoints(device, stroke.StylusPoints);
                stroke.StylusPoints.Changed += (s, a) => AddLassoPoints(device, stroke.StylusPoints);
            }
        }

        private void AddLassoPoints(WPFTouchPointDevice device, StylusPointCollection points)
        {
            if (points.Count == 0)
            {
                return;
            }

            // Only the newest point is fed; the selector filters points that lie too close.
            var point = _canvas.InnerRenderTransform.Transform((Point)points[points.Count - 1]);
            _selectionManager.AddPoint(_canvas, device, point);
        }

        private void OnStrokeCollected(object sender, StrokeCollectedEventArgs e)
        {
            var stroke = e.Stroke;
            _strokeDevices.TryGetValue(stroke, out var device);
            _strokeDevices.Remove(stroke);

            if (device != null && _selectionManager.CompleteSelection(device))
            {
                _canvas.Strokes.Remove(stroke);
                SelectionCreated?.Invoke(this, EventArgs.Empty);
                return;
            }

            MetaStrokeEventArgs args;
            if (SimpleInkGestureInterpreter.IsScratchoutGesture(stroke))
            {
                var scratchOutArgs = new MetaStrokeScratchOutEventArgs(stroke, _canvas);
                ScratchOutGesture?.Invoke(this, scratchOutArgs);
                args = scratchOutArgs;
            }
            else
            {
                args = new MetaStrokeEventArgs(stroke, _canvas);
                CreateInkInput?.Invoke(this, args);
            }

            if (args.Handled)
            {
                _canvas.Strokes.Remove(stroke);
            }
        }
    }
}
