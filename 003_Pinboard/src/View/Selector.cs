/*
 * Turns a drawn lasso into a selection. Each point from AddPoint goes to two lasso hit testers,
 * one over the item canvas and one over the group canvas, and to a PolygonRegion whose Points are
 * bound to a dashed yellow path. The hit testers report entered and left elements, which are
 * mapped to their nearest ISelectable ancestor and added to or removed from the Selection. Viewers
 * in edit mode or marked not selectable, and groups that are not collapsed, are skipped. The path
 * is shown on the visualization canvas when the first element enters an empty selection, and
 * FinishSelection takes it away again.
 */
using Pinboard.ItemUtils;
using InputFramework;
using InputFramework.MultiUserControls.Utilities;
using Pinboard.DataModel;
using Pinboard.View.Selections;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Pinboard.View
{
    public class Selector
    {
        private Canvas _itemCanvas;
        private Canvas _groupCanvas;
        private Canvas _visualizationCanvas;

        private UIElementLassoHitTester _itemHitTester;
        private UIElementLassoHitTester _groupHitTester;

        private PointPath _pointPath;
        private PolygonRegion _polygonRegion;

        /// <summary>
        /// Each hit tester accepts a point only when it is strictly farther than this from its last
        /// point: from (0,0), (8,8) is about 11.3 away and is skipped, while (9,9) is about 12.7
        /// away and is added.
        /// </summary>
        private double MINIMAL_DISTANCE = 12;

        public delegate void SelectionChangedEvent(object sender, EventArgs e);
        public delegate void ConfirmSelectionEvent(object sender, EventArgs e);

        public event SelectionChangedEvent SelectionChanged;
        public event ConfirmSelectionEvent ConfirmSelection;

        public Selection Selection
        {
            get;
            set;
        }

        public Selector(Canvas itemCanvas, Canvas groupCanvas, Canvas visualizationCanvas, Selection selection)
        {
            this._itemCanvas = itemCanvas;
            this._groupCanvas = groupCanvas;
            this._visualizationCanvas = visualizationCanvas;
            // Subscribed here, so the first element entering an empty selection puts the lasso
            // path on the canvas.
            ConfirmSelection += (this).OnConfirmSelection;
            Selection = selection;
            this._itemHitTester = new UIElementLassoHitTester(_itemCanvas, 50, false);
            this._itemHitTester.SelectionChanged += new UIElementLassoSelectionChangedEventHandler(OnUIElementSelectionChanged);
            this._groupHitTester = new UIElementLassoHitTester(_groupCanvas, 50, false);
            this._groupHitTester.SelectionChanged += new UIElementLassoSelectionChangedEventHandler(OnUIElementSelectionChanged);

            _polygonRegion = new PolygonRegion();
            _pointPath = new PointPath();

            _pointPath.Stroke = Brushes.Yellow;
            var dashArray = new DoubleCollection(2);
            dashArray.Add(2);
            dashArray.Add(2);
            _pointPath.StrokeDashArray = dashArray;
            _pointPath.StrokeStartLineCap = PenLineCap.Round;
            _pointPath.StrokeEndLineCap = PenLineCap.Round;
            _pointPath.StrokeThickness = 5;

            // The path's Points come from the polygon region through this binding; AddPoint calls
            // UpdateTarget after each new point so the path redraws.
            Binding binding = new Binding("Points");
            binding.Source = _polygonRegion;
            _pointPath.SetBinding(PointPath.PointsProperty, binding);

        }

        public void AddPoint(Point point)
        {
            //filter points with a small distance
            bool addItemPoint = _itemHitTester.Points.Count == 0 || (point - _itemHitTester.Points[_itemHitTester.Points.Count - 1]).Length > MINIMAL_DISTANCE;
            bool addGroupPoint = _groupHitTester.Points.Count == 0 || (point - _groupHitTester.Points[_groupHitTester.Points.Count - 1]).Length > MINIMAL_DISTANCE;
            if (addItemPoint)
            {
                //check if the last point isn't too close to the new one
                _itemHitTester.AddPoint(point, true, false);
            }

            if (addGroupPoint)
            {
                //check if the last point isn't too close to the new one
                _groupHitTester.AddPoint(point, true, false);
            }

            // The drawn polygon grows whenever either hit tester took the point, so the path can
            // hold points that one tester skipped.
            if (addItemPoint || addGroupPoint)
            {
                // The hit testers get the raw point, while the drawn polygon gets it mapped
                // through the wall view's content transform.
                var transform = MainView.Instance.uxWallView.uxContentTransform;
                var point2 = transform.Transform(point);

                _polygonRegion.AddPoint(point2);
                this._pointPath.GetBindingExpression(PointPath.PointsProperty)?.UpdateTarget();
            }
        }

        public bool FinishSelection()
        {
            // Removes the lasso path if it is shown; the hit testers and the polygon region are
            // left as they are.
            if (_visualizationCanvas.Children.Contains(_pointPath))
            {
                _visualizationCanvas.Children.Remove(_pointPath);
            }
            return !this.Selection.IsEmpty;
        }

        private void OnUIElementSelectionChanged(object sender, UIElementLassoSelectionChangedEventArgs args)
        {
            foreach (UIElement element in args.SelectedUIElements)
            {
                // Invisible elements are ignored both when they enter and when they leave the
                // lasso.
                if (element.IsVisible)
                {
                    ISelectable selectable = DetectSelectable(element);
                    if (selectable != null)
                    {
                        if (selectable is ViewerContainer viewer && (viewer.MetaViewer == null || viewer.MetaViewer.EditMode || !viewer.MetaViewer.Selectable))
                        {
                            // Do NOT add an element to the selection if it is currently in edit mode, so it is not moved or scaled
                        }
                        else if (selectable is Group group && !group.ItemStack.Collapsed)
                        {
                            // Do NOT add groups and their elements unless the group is in the collapsed state
                        }
                        else
                        {
                            // The confirm event fires only when the selection goes from empty to
                            // its first element, before that element is added.
                            if (Selection.IsEmpty)
                            {
                                RaiseConfirmSelectionEvent();
                            }

                            Selection.AddElement(selectable);
                        }
                    }
                }
            }

            foreach (UIElement element in args.DeselectedUIElements)
            {
                if (element.IsVisible)
                {
                    ISelectable selectable = DetectSelectable(element);
                    if (selectable != null && Selection.ContainsElement(selectable)) //need to check, since only certain elements can be selected
                    {
                        Selection.RemoveElement(selectable);
                    }
                }
            }

            // Raised once per hit-tester notification, even when no element was added or removed.
            RaiseSelectionChangedEvent();
        }

        private ISelectable DetectSelectable(UIElement element)
        {
            if (element is FrameworkElement)
            {
                // Walks up from the element to its first ISelectable ancestor; elements that are
                // not FrameworkElements yield null and are skipped by the callers.
                return VisualHelper.GetFirstParentOfType(element, typeof(ISelectable)) as ISelectable;
            }
            return null;
        }

        private void OnConfirmSelection(object sender, EventArgs e)
        {
            if (!this._visualizationCanvas.Children.Contains(this._pointPath))
            {
                this._visualizationCanvas.Children.Add(this._pointPath);
            }
        }

        private void RaiseSelectionChangedEvent()
        {
            SelectionChanged?.Invoke(this, new EventArgs());
        }

        private void RaiseConfirmSelectionEvent()
        {
            ConfirmSelection?.Invoke(this, new EventArgs());
        }
    }
}
