/*
 * Keeps a list of selectable pinboard elements and applies moves, scales, recolors, deletions and
 * exports to them as a group. Adding or removing an element subscribes or unsubscribes its item's
 * property changes and sets or clears a flag on its viewer. TranslateSelection and ScaleSelection
 * change item positions and scale factors while a guard flag is set, so the property-change
 * notifications they cause are not reported as external changes. Each mutation ends by raising its
 * matching event: changed, moved, scaled, removed or finished.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using MouseEventArgs2 = System.Windows.Input.MouseEventArgs;
using System.Collections.Generic;
using System.Linq;
using Pinboard;
using Pinboard.DataModel;
using Pinboard.Undo;
using InputFramework.WPFDevices;

namespace Pinboard.View
{
    public class Selection
    {
        // ##############################################################################
        // Event type definition, arguments
        public delegate void SelectionChangedEvent(object sender, SelectionChangedEventArgs e);
        public delegate void SelectionFinishedEvent(object sender, EventArgs e);
        /// <summary>
        /// Besides the offset, listeners get the pointer position that drove the move, or null when
        /// there was none.
        /// </summary>
        public delegate void SelectionMovedEvent(object sender, SelectionMovedEventArgs e, Point? manipulatorPosition);
        public delegate void SelectionRemovedEvent(object sender, EventArgs e);

        /// <summary>
        /// Chooses which flag SetViewerFlag writes on a viewer as it enters or leaves the
        /// selection: Selected in Select mode, Grouped in Group mode.
        /// </summary>
        public enum FlagMode
        {
            Select,
            Group
        }

        /// <summary>
        /// Insertion-ordered list of selected elements; AddElement keeps duplicates out by checking
        /// ContainsElement first.
        /// </summary>
        protected readonly List<ISelectable> SelectedElements = new List<ISelectable>();

        /// <summary>
        /// True only inside TranslateSelection and ScaleSelection; both change handlers return
        /// early while it is set.
        /// </summary>
        bool _isManipulatingSelection;


        /// <summary>
        /// getSelectable maps a content item to its selectable view; the class uses it to find an
        /// item's ViewerContainer and MetaViewer.
        /// </summary>
        public Selection(Func<ContentItem, ISelectable> getSelectable)
        {
            ViewerFlagMode = FlagMode.Select;
            GetSelectable = getSelectable;
        }

        public event SelectionChangedEvent SelectionChanged;
        public event SelectionMovedEvent SelectionMoved;
        public event SelectionRemovedEvent SelectionRemoved;
        public event SelectionFinishedEvent SelectionFinished;

        public event EventHandler<SelectionScaledEventArgs> SelectionScaled;

        public event EventHandler SelectedViewerExternallyChanged;

        public Func<ContentItem, ISelectable> GetSelectable { get; }

        protected WPFTouchPointDevice Owner { get; set; }

        public bool IsEmpty => SelectedElements.Count == 0;

        /// <summary>
        /// Returns the live list, not a copy, so adding to it directly skips the subscriptions and
        /// viewer flags that AddElement sets.
        /// </summary>
        public List<ISelectable> Selectables => SelectedElements;

        /// <summary>
        /// Builds a new list of the underlying items on every access, in selection order.
        /// </summary>
        protected IEnumerable<ContentItem> SelectedItems
        {
            get
            {
                var items = new List<ContentItem>();
                foreach (ISelectable selectable in Selectables)
                {
                    items.Add(selectable.Item);
                }
                return items;
            }
        }

        public FlagMode ViewerFlagMode { get; set; }

        /// <summary>
        /// The center of the union of all selected bounds, using a Group's own Bounds and an item's
        /// Bounds otherwise. With items at (0,0,100,100) and (200,0,100,100), the union is
        /// (0,0,300,100) and the center is (150,50). With nothing selected the rect stays
        /// Rect.Empty, whose infinite coordinates give a non-finite center.
        /// </summary>
        protected Point Center
        {
            get
            {
                var rect = Rect.Empty;

                foreach (ISelectable selectable in Selectables)
                {
                    var group = selectable as Group;
                    if (group != null)
                    {
                        rect.Union(group.Bounds);
                    }
                    else
                    {
                        rect.Union(selectable.Item.Bounds);
                    }
                }

                return new Point(rect.X + rect.Width / 2, rect.Y + rect.Height / 2);
            }
        }

        /// <summary>
        /// Ignores null selectables, selectables without an item, and ones already selected.
        /// SelectionChanged is raised before the viewer container is looked up.
        /// </summary>
        public void AddElement(ISelectable selectable)
        {
            if (selectable?.Item == null || ContainsElement(selectable))
            {
                return;
            }

            SelectedElements.Add(selectable);
            selectable.Item.PropertyChanged += OnSelectedItemPropertyChanged;
            RaiseSelectionChangedEvent(selectable, null);

            ViewerContainer viewerContainer = GetSelectable(selectable.Item) as ViewerContainer;
            // The comparison with true makes a null container or item count as not a landmark.
            // Only landmark containers get the corner-coordinate subscription.
            if (viewerContainer?.Item?.IsLandmarkItem() == true)
            {
                viewerContainer.CornerCoordinatesChanged += OnLandmarkViewerContainerCornerCoordinatesChanged;
            }

            MetaViewer viewer = viewerContainer?.MetaViewer;
            if (viewer != null)
            {
                SetViewerFlag(viewer, true);
            }
        }

        public bool ContainsElement(ISelectable selectable)
        {
            return SelectedElements.Contains(selectable);
        }

        /// <summary>
        /// Undoes what AddElement set up, in reverse, and raises SelectionChanged only if the
        /// element was actually selected.
        /// </summary>
        public void RemoveElement(ISelectable selectable)
        {
            if (ContainsElement(selectable))
            {
                SelectedElements.Remove(selectable);
                selectable.Item.PropertyChanged -= OnSelectedItemPropertyChanged;

                ViewerContainer viewerContainer = GetSelectable(selectable.Item) as ViewerContainer;
                if (viewerContainer != null)
                {
                    viewerContainer.CornerCoordinatesChanged -= OnLandmarkViewerContainerCornerCoordinatesChanged;
                }

                MetaViewer viewer = viewerContainer?.MetaViewer;
                if (viewer != null)
                {
                    SetViewerFlag(viewer, false);
                }

                RaiseSelectionChangedEvent(null, selectable);
            }
        }

        /// <summary>
        /// Detaches every element the way RemoveElement does, but raises one SelectionRemoved
        /// instead of a SelectionChanged per element.
        /// </summary>
        public void Clear()
        {
            foreach (ISelectable selectable in SelectedElements)
            {
                selectable.Item.PropertyChanged -= OnSelectedItemPropertyChanged;
                ViewerContainer viewerContainer = GetSelectable(selectable.Item) as ViewerContainer;
                if (viewerContainer != null)
                {
                    viewerContainer.CornerCoordinatesChanged -= OnLandmarkViewerContainerCornerCoordinatesChanged;
                }
                MetaViewer viewer = viewerContainer?.MetaViewer;
                if (viewer != null)
                {
                    SetViewerFlag(viewer, false);
                }
            }
            SelectedElements.Clear();

            RaiseSelectionRemovedEvent();
        }

        /// <summary>
        /// A Group is moved by shifting every item in its ItemStack; other elements shift their own
        /// item. The guard is reset in finally, so an exception cannot leave external-change
        /// reporting switched off.
        /// </summary>
        public void TranslateSelection(Vector offset, Point? manipulatorPosition)
        {
            //Guard against roundtrips based on property changes of ContentItems while we're doing the update
            _isManipulatingSelection = true;
            try
            {
                foreach (ISelectable selectable in SelectedElements)
                {
                    var group = selectable as Group;
                    if (group != null)
                    {
                        foreach (ContentItem viewer in group.ItemStack.Stack)
                        {
                            viewer.Position += offset;
                        }
                        continue;
                    }
                    if (selectable.Item != null)
                    {
                        selectable.Item.Position += offset;
                    }
                }
            }
            finally
            {
                _isManipulatingSelection = false;
            }
            // Raised after the guard is cleared, so listeners reacting to the move are not
            // silenced.
            RaiseSelectionMovedEvent(offset, manipulatorPosition);
        }

        /// <summary>
        /// When no center is given, it scales about the middle of the selection's combined bounds.
        /// Group members are only moved, and their scale factors stay the same. A plain item's
        /// center is moved to where the scale matrix sends it, then its scale factor is multiplied.
        /// </summary>
        public void ScaleSelection(double uniformScale, Point? center, Point? manipulatorPosition)
        {
            if (center == null)
            {
                center = Center;
            }
            //Guard against roundtrips based on property changes of ContentItems while we're doing the update
            _isManipulatingSelection = true;
            try
            {
                foreach (ISelectable selectable in SelectedElements)
                {
                    Matrix scaleAtMatrix = new Matrix();
                    // ScaleAt maps a point p to c + s(p - c). With c=(0,0) and s=2, an item
                    // centered at (10,10) moves to (20,20).
                    scaleAtMatrix.ScaleAt(uniformScale, uniformScale, center.Value.X, center.Value.Y);
                    Group group = selectable as Group;
                    // Group.Center is in group-canvas coordinates, so it is converted into
                    // item-canvas coordinates before the scale matrix is applied.
                    if (group != null)
                    {
                        // TRANSLATE Group CENTER FROM GroupCanvas TO View TO GET ITS GLOBAL POSITION
                        // WE NEED ITEM POSITION INSTEAD OF CANVAS POSITION, SO WE HAVE TO CORRECT
                        // THEM BY THE RESPECTIVE SCREEN POSITION OF THE GROUP AND THE VIEW. 
                        // THIS ENHANCEMENT BOOSTS GROUPING PERFORMANCE, BECAUSE THEY DO NOT SPRING
                        // FAR AWAY AT THE BEGINNING OF THE ZOOM TO THEIR SOON-TO-BE-OFFICIAL
                        // POSITION IN THE GROUP.
                        Point groupCenterInView = MainView.Instance.uxWallView.uxGroupCanvas.TranslatePoint(group.Center,
                                                                       MainView.Instance.uxWallView.uxItemCanvas);
                        Vector translationOffset = scaleAtMatrix.Transform(groupCenterInView) - groupCenterInView;

                        foreach (var viewer in group.ItemStack.Stack)
                        {
                            viewer.Position += translationOffset;
                        }
                        continue;
                    }
                    // The new factor is read before the position changes. In the example above,
                    // Position moves by (10,10) and a ScaleFactor of 1 becomes 2.
                    double scaleFactor = selectable.Item.ScaleFactor*uniformScale;
                    Point viewerCenter = selectable.Item.Bounds.TopLeft +
                                         new Vector(selectable.Item.Bounds.Width/2, selectable.Item.Bounds.Height/2);
                    Vector oldOffset = scaleAtMatrix.Transform(viewerCenter) - viewerCenter;
                    selectable.Item.Position += oldOffset;
                    selectable.Item.ScaleFactor = scaleFactor;
                }
            }
            finally
            {
                _isManipulatingSelection = false;
            }

            RaiseSelectionScaledEvent(uniformScale, center.Value);
        }

        public void FinishSelection()
        {
            RaiseSelectionFinishedEvent();
        }

        /// <summary>
        /// Returns the ColorID held by the most selected items. Each ColorID is used as an index
        /// into 11 counters, so it must be between 0 and 10. An empty selection returns 0.
        /// </summary>
        protected int GetMostFrequentViewerColorInSelection()
        {
            //create an array for counting the different kind of colors
            int[] colorCounter = new int[11];
            //Clear it
            for (int i = 0; i < colorCounter.Length; i++)
            {
                colorCounter[i] = 0;
            }
            //Count the color
            foreach (ISelectable selectable in SelectedElements)
            {
                colorCounter[selectable.Item.ColorID] = colorCounter[selectable.Item.ColorID] + 1;
            }

            //detect the most frequent color in the selection by counting the colors in this arrayIndex
            int currentMax = colorCounter[0];  //cache always the maximum counter value
            int currentIndex = 0;              //cache always the incrementor index variable
            // The strict greater-than means a tie goes to the lowest ColorID: counts of 2 for IDs
            // 3 and 5 return 3.
            for (int i = 1; i < colorCounter.Length; i++)
            {
                if (colorCounter[i] > currentMax)
                {
                    currentMax = colorCounter[i];
                    currentIndex = i;
                }
            }
            return currentIndex;
        }

        /// <summary>
        /// Sets hit testing on the selectable itself, while EnableItemsForInteraction resets it on
        /// the view that GetSelectable returns for each item.
        /// </summary>
        public void DisableItemsForInteraction()
        {
            foreach (ISelectable selectable in Selectables)
            {
                selectable.IsHitTestVisible = false;
            }
        }

        public void EnableItemsForInteraction()
        {
            foreach (ISelectable selectable in Selectables)
            {
                GetSelectable(selectable.Item).IsHitTestVisible = true;
            }
        }
        

        /// <summary>
        /// Recolor all selected elements with the given color.
        /// </summary>
        /// <param name="colorId">The color to be applied to the selected elements</param>
        protected void RecolorElements(int colorId)
        {
            foreach (ISelectable selectable in SelectedElements)
            {
                selectable.Item.ColorID = colorId;
            }
        }

        /// <summary>
        /// Delete all selected elements
        /// </summary>
        public void DeleteSelection()
        {
            // Undo History
            HistoryManager.Instance.BeginBatch(UserContext.CurrentUser);

            // Delete all selected viewers:
            foreach (ISelectable selectable in SelectedElements)
            {
                // A ViewerContainer kills its single MetaViewer; a Group kills every viewer in it.
                // All kills and the selection clear sit inside one history batch for the current
                // user.
                var element = selectable as ViewerContainer;
                if (element != null)
                {
                    element.MetaViewer.Kill(false);
                }
                else
                {
                    Group group = selectable as Group;
                    if (group != null)
                    {
                        // Elements that are neither a ViewerContainer nor a Group are left in
                        // place.
                        foreach (MetaViewer aViewer in group.ViewersInGroup)
                        {
                            aViewer.Kill(false);
                        }
                    }
                }
            }

            //Clear the selectionFlags
            MainView.Instance.uxWallView.SelectionManager.ClearSelection(this);

            // Undo History
            HistoryManager.Instance.EndBatch(UserContext.CurrentUser);
        }


        /// <summary>
        /// Take a selection and export it to an xml and ink file as .dat container.
        /// </summary>
        protected void ExportSelection()
        {
            // Collects the items in selection order and hands them, with the active view model, to
            // the export handler's dialog flow.
            List<ContentItem> selectedItems = new List<ContentItem>();
            foreach (ISelectable selectable in SelectedElements)
            {
                selectedItems.Add(selectable.Item);
            }
            Pinboard.Export.ExportHandler.Instance.ExportSelectionWithDialog(selectedItems, ViewModelManager.Instance.ActiveViewModel);
        }

        /// <summary>
        /// Take a selection and send it to the RTF exporter object
        /// </summary>
        protected void PrintSelection()
        {
            // Collects the items in selection order for the print exporter; the exporter is given
            // the active view model and false.
            List<ContentItem> selectedItems = new List<ContentItem>();
            foreach (ISelectable selectable in SelectedElements)
            {
                selectedItems.Add(selectable.Item);
            }
            //Invoke RTF document creation and automatic opening
            var print = new Pinboard.Export.Print();
            print.PrintSelection(selectedItems, ViewModelManager.Instance.ActiveViewModel, false);
        }

        /// <summary>
        /// Reports only geometry properties (Position, ScaleFactor, Width, Height) as external
        /// changes. Other properties, and any change made while the guard is set, are ignored.
        /// </summary>
        private void OnSelectedItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (_isManipulatingSelection)
            {
                return;
            }

            if (new[] { "Position", "ScaleFactor", "Width", "Height" }.Contains(e.PropertyName))
            {
                SelectedViewerExternallyChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Corner changes on a selected landmark container count as external changes, unless they
        /// occur while the selection itself is moving or scaling.
        /// </summary>
        private void OnLandmarkViewerContainerCornerCoordinatesChanged(object sender, EventArgs e)
        {
            if (_isManipulatingSelection)
            {
                return;
            }

            SelectedViewerExternallyChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Does nothing for a null viewer or an unknown mode; otherwise it writes the flag chosen
        /// by ViewerFlagMode.
        /// </summary>
        private void SetViewerFlag(MetaViewer viewer, bool value)
        {
            if (viewer == null)
            {
                return;
            }
            if (ViewerFlagMode == FlagMode.Select)
            {
                viewer.Selected = value;
            }
            else if (ViewerFlagMode == FlagMode.Group)
            {
                viewer.Grouped = value;
            }
        }

        /// <summary>
        /// Each raise lists at most one added and one removed element; callers pass null for the
        /// side that does not apply.
        /// </summary>
        private void RaiseSelectionChangedEvent(ISelectable added, ISelectable removed)
        {
            var args = new SelectionChangedEventArgs();
            if (added != null)
            {
                args.SelectedElements.Add(added);
            }
            if (removed != null)
            {
                args.DeselectedElements.Add(removed);
            }
            SelectionChanged?.Invoke(this, args);
        }


        /// <summary>
        /// Raises SelectionMoved with the offset that was applied.
        /// </summary>
        private void RaiseSelectionMovedEvent(Vector offset, Point? manipulatorPosition)
        {
            var args = new SelectionMovedEventArgs(offset);
            SelectionMoved?.Invoke(this, args, manipulatorPosition);
        }

        private void RaiseSelectionScaledEvent(double uniformScale, Point center)
        {
            var args = new SelectionScaledEventArgs(uniformScale, center);
            SelectionScaled?.Invoke(this, args);
        }

        private void RaiseSelectionRemovedEvent()
        {
            SelectionRemoved?.Invoke(this, new EventArgs());
        }

        private void RaiseSelectionFinishedEvent()
        {
            SelectionFinished?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Both lists are created empty in the constructor, so handlers can read them without null
        /// checks.
        /// </summary>
        public class SelectionChangedEventArgs : EventArgs
        {
            public SelectionChangedEventArgs()
            {
                SelectedElements = new List<ISelectable>();
                DeselectedElements = new List<ISelectable>();
            }

            public List<ISelectable> SelectedElements { get; }

            public List<ISelectable> DeselectedElements { get; }
        }

        public class SelectionMovedEventArgs : EventArgs
        {
            public SelectionMovedEventArgs(Vector offset)
            {
                Offset = offset;
            }

            public Vector Offset { get; }
        }

        /// <summary>
        /// Center is the point actually used for scaling, including the computed selection center
        /// when none was passed.
        /// </summary>
        public class SelectionScaledEventArgs : EventArgs
        {
            public SelectionScaledEventArgs(double uniformScale, Point center)
            {
                UniformScale = uniformScale;
                Center = center;
            }

            public double UniformScale { get; }

            public Point Center { get; }
        }
    }
}
