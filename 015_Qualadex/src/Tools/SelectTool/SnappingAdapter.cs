/*
 * Connects a document's view model to the snapping system used while selections are dragged or
 * dropped. Image backgrounds are turned into snapping cells, held in a quad tree owned by a
 * CellManager. The cells are rebuilt whenever the document or its background collection changes.
 * Each select adorner gets a combined cell-and-guide strategy that is kept in a dictionary until
 * touch-up. That dictionary also supplies the set of items being moved, which are left out of cell
 * contents and foreground guides, and is the source of the aggregated ActiveGuides and
 * ActiveCells.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using InputFramework.MultiUserControls;
using InputFramework.MultiUserControls.Input.Snapping;
using InputFramework.MultiUserControls.Ink.Tools.Select;
using InputFramework.MultiUserControls.Utilities;
using InputFramework.MultiUserControls.Utilities.QuadTree;
using PersistenceBase.Cache;
using PixelLab.Common;
using Qualadex.ViewModel;

namespace Qualadex.Tools.SelectTool
{
    internal class SnappingAdapter
    {
        private readonly CellManager _cellManager;

        /// <summary>
        /// Simply re-reads the auto-arrange setting, so drop fitting follows it at call time.
        /// </summary>
        private bool IsDropFittingEnabled => IsAutoArrangeToCellEnabled();

        public Func<Rect> GetVisibleRect
        {
            get { return _cellManager.GetVisibleRect; }
            set { _cellManager.GetVisibleRect = value; }
        }

        private DocumentVM _currentDocument;

        /// <summary>
        /// Moves the background-change handler from the previous document's collection to the new
        /// one, then starts a fresh cell rebuild without awaiting it.
        /// </summary>
        public DocumentVM CurrentDocument
        {
            get { return _currentDocument; }
            set
            {
                void OnBackgroundContentChanged(object sender, NotifyCollectionChangedEventArgs args)
                {
                    UpdateSnappingCellsAsync().Forget();
                }

                if (_currentDocument != null) _currentDocument.BackgroundContent.CollectionChanged -= OnBackgroundContentChanged;
                _currentDocument = value;
                if (_currentDocument != null) _currentDocument.BackgroundContent.CollectionChanged += OnBackgroundContentChanged;

                UpdateSnappingCellsAsync().Forget();

            }
        }

        /// <summary>
        /// One entry per adorner currently being manipulated; its keys define which content counts
        /// as moving.
        /// </summary>
        private readonly Dictionary<SelectAdorner, SnapToCellsAndGuidesStrategy> _selectionToGuides =
            new Dictionary<SelectAdorner, SnapToCellsAndGuidesStrategy>();

        /// <summary>
        /// These settings are delegates, evaluated each time a strategy is built, so a strategy
        /// keeps the values it was created with.
        /// </summary>
        public Func<bool> IsEnabled { get; set; } = () => true;
        public Func<bool> IsAutoArrangeToCellEnabled { get; set; } = () => true;
        public Func<double> Threshold { get; set; } = () => 5d;
        public Func<bool> SnapToCenterGuide { get; set; } = () => true;
        public Func<bool> GuidesFromForegroundContentItems { get; set; } = () => true;
        public ObservableCollection<IGuide> ActiveGuides { get; } = new ObservableCollection<IGuide>();
        public ObservableCollection<SnappingCell> ActiveCells { get; } = new ObservableCollection<SnappingCell>();

        /// <summary>
        /// Quad tree tuning for the cell index; the tolerance is used by UpdateItem to skip
        /// negligible moves.
        /// </summary>
        private static readonly Size MinLeafSize = new Size(100, 100);
        private const double IsTheSameRectTolerance = 0.0001;
        private const int MaxObjectsPerLeaf = 20;

        public SnappingAdapter()
        {
            _cellManager = new CellManager
            {
                GetItemsInCell = GetItemsInCell,
                UpdateItem = UpdateItem
            };
        }

        private async Task UpdateSnappingCellsAsync()
        {
            // The new empty tree is installed before enumeration finishes, so snapping during a
            // rebuild sees only the cells inserted so far. An older rebuild still running keeps
            // inserting into its own, now detached, tree.
            _cellManager.Cells = new QuadTree<SnappingCell>(MinLeafSize, MaxObjectsPerLeaf);

            await EnumerateCellsAsync(_cellManager.Cells);
        }

        public ISnappingStrategy GetSnappingController(SelectAdorner adorner)
        {
            // A null result means the caller gets no snapping for this adorner.
            if(!IsEnabled() || CurrentDocument == null) return null;

            var cellStrategy = new SnapToCellsStrategy(_cellManager)
            {
                IsEnabled = IsAutoArrangeToCellEnabled(),
            };

            // Guides come from the bounds of every background item, not just the images used for
            // cells.
            var guides = new SnapToGuidesStrategy(CurrentDocument.BackgroundContent
                .Select(bg => bg.GetTransformedBounds()))
            {
                Threshold = Threshold(),
                SnapToHorizontalGuide = true,
                SnapToVerticalGuide = true,
                SnapToHorizontalCenterGuide = SnapToCenterGuide(),
                SnapToVerticalCenterGuide = SnapToCenterGuide(),
                IsRepellentGridEnabled = false,
            };

            var snappingStrategy = new SnapToCellsAndGuidesStrategy(cellStrategy, guides);
            // Registering before collecting foreground guides matters: GetCurrentlyMovedItems then
            // includes this adorner's own selection, so the dragged items never produce guides for
            // themselves.
            Add(adorner, snappingStrategy);


            if (GuidesFromForegroundContentItems())
            {
                var excludeList = GetCurrentlyMovedItems();
                CurrentDocument.Content.Where(fg => !excludeList.Contains(fg)).ForEach(fg => guides.AddFromRect(fg.GetTransformedBounds(), true));
            }

            return snappingStrategy;
        }

        /// <summary>
        /// Cell manager callback. It returns document content whose transformed bounds fit inside
        /// the cell bounds expanded by 0.1, excluding moving items. It returns an empty sequence
        /// when there is no document.
        /// </summary>
        private IEnumerable<IQuadObject> GetItemsInCell(SnappingCell cell)
        {
            var excludeList = GetCurrentlyMovedItems();
            var grownCellBounds = cell.Bounds.Expand(0.1);
            return CurrentDocument?.Content
                       .Where(bvm => grownCellBounds.Contains(bvm.GetTransformedBounds()) &&
                                     !excludeList.Contains(bvm)) ??
                   Enumerable.Empty<IQuadObject>();
        }

        /// <summary>
        /// Each registered adorner's Selection must be a SketchSelection, otherwise the cast
        /// throws. The result is lazy and is re-evaluated on each Contains call.
        /// </summary>
        private IEnumerable<IQuadObject> GetCurrentlyMovedItems()
        {
            return _selectionToGuides.Keys.SelectMany(adorner => ((SketchSelection)adorner.Selection).SelectedContent);
        }

        /// <summary>
        /// Returns a cells-only strategy that is not registered, so it never shows up in
        /// ActiveCells.
        /// </summary>
        public ISnappingStrategy GetDropFittingStrategy()
        {
            if (!IsEnabled() || !IsDropFittingEnabled || CurrentDocument == null) return null;

            return new SnapToCellsStrategy(_cellManager);
        }

        #region private

        private Task EnumerateCellsAsync(QuadTree<SnappingCell> cells)
        {
            if (CurrentDocument == null) return Task.CompletedTask;

            //Only enumerate images and not PDFs because cell count would be very high
            var imageVms = CurrentDocument.BackgroundContent.Where(cvm => cvm is ImageVM).Cast<ImageVM>();

            // Images are fetched through the file cache and recognized concurrently. Each one
            // inserts its cells as soon as it is ready, and the returned task completes when all
            // are done.
            var insertTasks = imageVms
                .Select(async imageVm =>
                {
                    var path = await FileCache.HitAndStoreAsync(imageVm.Model.Url);
                    cells.Insert(Singleton<SvgCellRecognizer>.Instance.TryGetCells(path, imageVm.Bounds.Size,
                        imageVm.Model.Transformation));
                }).ToArray();

            return Task.WhenAll(insertTasks);
        }

        /// <summary>
        /// Removing first prevents duplicate event subscriptions when the same adorner is
        /// registered again.
        /// </summary>
        private void Add(SelectAdorner adorner, SnapToCellsAndGuidesStrategy snappingStrategy)
        {
            Remove(adorner);
            _selectionToGuides[adorner] = snappingStrategy;

            snappingStrategy.GuidesStrategy.CurrentlySnappedGuides.CollectionChanged += UpdateActiveGuides;
            snappingStrategy.CellsStrategy.SnappedCellChanged += UpdateActiveCells;

            adorner.PreviewTouchUp += AdornerOnTouchUp;

            UpdateActiveGuides();
        }

        private void Remove(SelectAdorner adorner)
        {
            if (_selectionToGuides.TryGetValue(adorner, out SnapToCellsAndGuidesStrategy snappingStrategy))
            {
                _selectionToGuides.Remove(adorner);

                snappingStrategy.GuidesStrategy.CurrentlySnappedGuides.CollectionChanged -= UpdateActiveGuides;
                snappingStrategy.CellsStrategy.SnappedCellChanged -= UpdateActiveCells;

                UpdateActiveGuides();
                UpdateActiveCells();

                _cellManager.UpdateAllVisible();
            }

            // Runs even for unregistered adorners, so the subscription made in Add never stacks.
            adorner.PreviewTouchUp -= AdornerOnTouchUp;
        }

        /// <summary>
        /// The optional parameters let this serve as an event handler and also be called directly.
        /// It rebuilds the list from every registered strategy's snapped guides.
        /// </summary>
        private void UpdateActiveGuides(object s = null, EventArgs a = null)
        {
            ActiveGuides.Clear();
            ActiveGuides.AddRange(_selectionToGuides.Values.SelectMany(v => v.GuidesStrategy.CurrentlySnappedGuides));
        }

        /// <summary>
        /// Collects one snapped cell per registered strategy, skipping strategies that are not
        /// snapped to any cell.
        /// </summary>
        private void UpdateActiveCells(object sender = null, GenericChangedEventArgs<SnappingCell> e = null)
        {
            ActiveCells.Clear();
            ActiveCells.AddRange(_selectionToGuides.Values.Where(v => v.CellsStrategy.SnappedCell != null)
                .Select(v => v.CellsStrategy.SnappedCell));
        }

        #endregion

        #region Detach targets when touching up

        private void AdornerOnTouchUp(object sender, TouchEventArgs e)
        {
            var adorner = (SelectAdorner) sender;
            // Queuing the removal lets the current touch event finish before the adorner is
            // unregistered.
            adorner.Dispatcher.InvokeAsync(() => { Remove(adorner); }); // Dispatch to prevent disposing

        }

        #endregion


        /// <summary>
        /// Cell manager callback that moves and resizes a content item to fit the target cell
        /// rectangle. Items must be ContentVM instances.
        /// </summary>
        private void UpdateItem(IQuadObject item, Rect newRect)
        {
            //increases performance
            if (item.Bounds.IsApproximatelyTheSame(newRect, IsTheSameRectTolerance)) return;

            ((ContentVM)item).Transform(item.Bounds.GetTransformationToFit(newRect));
        }
    }
}
