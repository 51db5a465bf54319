/*
 * Draws a convex hull around the selected items on the selection canvas and keeps a context-menu
 * handle centred on it on the menu canvas. Events from the base selection either extend the hull's
 * points or rebuild them, and they move or scale the hull's render transform. A
 * ConvexHullManipulator turns input on the hull into translate and scale calls, wrapped by
 * Starting and OnInteractionCompleted, which open and close a history batch. Commands from the
 * handle edit the selected items, mostly inside a history batch, and usually clear the selection
 * afterwards. OnSelectionRemoved detaches every handler and drops the hull, the behavior and the
 * handle.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using InputFramework.MultiUserControls;
using InputFramework.MultiUserControls.Controls;
using InputFramework.MultiUserControls.Controls.CustomFonts;
using static InputFramework.MultiUserControls.Dialogs.FeedbackWindow;
using InputFramework.MultiUserControls.Ink.InkRecognition;
using InputFramework.MultiUserControls.Resources;
using InputFramework.MultiUserControls.Resources.i18n;
using InputFramework.MultiUserControls.StyleSelector;
using InputFramework.MultiUserControls.Utilities;
using InputFramework.WPFDevices;
using Pinboard.DataModel;
using Pinboard.Import;
using Pinboard.MindMap;
using Pinboard.Undo;
using Pinboard.Utilities;
using Pinboard.View.ContextMenu;
using Telemetry;
using Clipboard = System.Windows.Clipboard;
using DataFormats = System.Windows.DataFormats;
using IDataObject = System.Windows.IDataObject;
using MenuItem = System.Windows.Controls.MenuItem;

namespace Pinboard.View
{
    /// <summary>
    /// Visual and command side of a Selection: base-class events drive the hull and handle, and
    /// handle commands act on SelectedItems.
    /// </summary>
    public class SelectionAdorner : Selection {
        /// <summary>
        /// Unscaled hit border width from resources. After each interaction it is divided by
        /// _accumulatedScale, so 10 at a scale of 2 becomes 5 in hull space.
        /// </summary>
        private readonly double _hitBorderThickness;
        /// <summary>
        /// Null until OnSelectionFinished creates it, rebuilt after each interaction, and set back
        /// to null by DisposeSelectionHandle.
        /// </summary>
        private ContextMenu.SelectionHandle _selectionHandle;
        /// <summary>
        /// Set to null in OnSelectionRemoved; RebuildConvexHull, UpdateSelectHandlerPosition and
        /// OnSelectionChanged check for that.
        /// </summary>
        private ConvexHull _convexHull;
        /// <summary>
        /// Last render transform given to the hull by a move or scale, reset to Identity on each
        /// selection change. UpdateSelectHandlerPosition maps HullCenter through it.
        /// </summary>
        private Transform _appliedTransform = Transform.Identity;
        /// <summary>
        /// Turns input on the hull into Starting, ScaleSelection, TranslateSelection and Completed
        /// callbacks.
        /// </summary>
        private IConvexHullBehavior _convexHullBehavior;
        /// <summary>
        /// Pen thickness from resources, kept as the base stroke width for rescaling after
        /// interactions.
        /// </summary>
        private readonly double _borderSize;
        /// <summary>
        /// Product of every UniformScale seen, so scales of 1.5 then 2 give 3. Nothing in this
        /// class resets it.
        /// </summary>
        private double _accumulatedScale = 1;

        /// <summary>
        /// Both canvases are required. The four FindResource lookups throw if a resource key is not
        /// found, before menuCanvas is even checked.
        /// </summary>
        public SelectionAdorner(Canvas selectionCanvas, Canvas menuCanvas, Func<ContentItem, ISelectable> getSelectable)
            : base(getSelectable) {
             if (selectionCanvas == null) {
                throw new ArgumentNullException("selectionCanvas");
            }

            var borderThickness = (double) selectionCanvas.FindResource("StandardSelectionHitBorderThickness");
            var borderColor = (Brush) selectionCanvas.FindResource("StandardSelectionBorder");
            var fillColor = (Brush) selectionCanvas.FindResource("StandardSelectionFill");
            var penStyle = (Pen) selectionCanvas.FindResource("StandardSelectionPenStyle");
            _hitBorderThickness = borderThickness;

            SelectionCanvas = selectionCanvas;
            MenuCanvas = menuCanvas ?? throw new ArgumentNullException("menuCanvas");
            // These subscriptions are mirrored by the unsubscriptions in OnSelectionRemoved.
            SelectionChanged += OnSelectionChanged;
            SelectionMoved += OnSelectionMoved;
            SelectionScaled += OnSelectionScaled;
            SelectionRemoved += OnSelectionRemoved;
            SelectionFinished += OnSelectionFinished;
            SelectedViewerExternallyChanged += OnSelectedViewerExternallyChanged;

            _convexHull = new ConvexHull {
                Stroke = borderColor,
                Fill = fillColor,
                PenStyle = penStyle
            };
            // The hull's stroke starts at the pen thickness; the same value is kept in _borderSize
            // as the base for later rescaling.
            _borderSize = _convexHull.StrokeThickness = penStyle.Thickness;
            _convexHull.HitBorderThickness = borderThickness;
            // The hull must be on the canvas to render and to receive the input that the
            // manipulator listens to.
            SelectionCanvas.Children.Add(_convexHull);

            _convexHullBehavior = new ConvexHullManipulator(SelectionCanvas, _convexHull);
            _convexHullBehavior.Starting += Starting;
            _convexHullBehavior.Completed += OnInteractionCompleted;
            _convexHullBehavior.ScaleSelection += ScaleSelection;
            _convexHullBehavior.TranslateSelection += TranslateSelection;
            // Passed as a lambda so the read-only flag is checked on each use, not fixed at
            // construction.
            _convexHullBehavior.IsEnabled = () => !WallView.GetIsReadOnly(SelectionCanvas);
        }

        private Canvas SelectionCanvas { get; }

        private Canvas MenuCanvas { get; }
        
        /// <summary>
        /// Adds the corner points of newly selected elements to the hull when nothing was
        /// deselected, because points can only be added incrementally. Any deselection forces a
        /// full rebuild from the remaining Selectables.
        /// </summary>
        private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.DeselectedElements.Count == 0)
            {
                foreach (var selectable in e.SelectedElements)
                {
                    var selectableHull = GetCornerCoordinates(selectable);
                    // Null-conditional because the hull is gone after OnSelectionRemoved.
                    _convexHull?.AddDataPoints(selectableHull);
                }
            }
            else
            {
                RebuildConvexHull();
            }
            // Only the handle-position mapping is reset here; the hull's own RenderTransform keeps
            // its value.
            _appliedTransform = Transform.Identity;
        }

        /// <summary>
        /// Collects the corner points of every current selectable, replaces the hull's data points
        /// with them, then re-centres the handle.
        /// </summary>
        private void RebuildConvexHull()
        {
            if (_convexHull == null)
            {
                return;
            }
            var totalSelectedElements = new List<Point>();
            foreach (var selectable in Selectables)
            {
                var selectableHull = GetCornerCoordinates(selectable);
                totalSelectedElements.AddRange(selectableHull);
            }

            _convexHull.ResetDataPoints(totalSelectedElements);
            UpdateSelectHandlerPosition();
        }

        /// <summary>
        /// Called when a manipulation of the hull begins; hides the handle, registers moved viewers
        /// and raises the starting routed event.
        /// </summary>
        private void Starting(InteractingUser manipulatingUser, bool isInjected, Point? manipulatorPosition)
        {
            // Injected manipulations come from OnDuplicateSelection, which has already begun a
            // batch, so only real input opens a new one here.
            if (!isInjected)
            {
                HistoryManager.Instance.BeginBatch(manipulatingUser);
            }

            // The owner is the current user's first device, which is then passed to
            // HijackSelection.
            Owner = UserContext.CurrentUser.Devices[0];
            MainView.Instance.uxWallView.SelectionManager.HijackSelection(this, Owner);
            if (_selectionHandle != null)
            {
                // Hidden while the hull is dragged; OnInteractionCompleted recreates it at the new
                // position.
                _selectionHandle.Visibility = Visibility.Collapsed;
            }

            // Prepare Move
            foreach (var selectable in SelectedElements)
            {
                // Only elements whose selectable is a ViewerContainer with a MetaViewer are
                // registered for a move with the GroupManager.
                var viewerContainer = GetSelectable(selectable.Item) as ViewerContainer;
                var movedViewer = viewerContainer?.MetaViewer;
                if (movedViewer != null)
                {
                    MainView.Instance.uxWallView.GroupManager.RegisterMoveOnViewer(movedViewer);
                }
            }

            MetaContainerTransformationRoutedEvents.
                RaiseTransformationStartingEvent(_convexHull, SelectedElements.OfType<MetaContainer>().ToList(),
                    manipulatorPosition, UserContext.CurrentDevice);
        }

        /// <summary>
        /// Ends a manipulation: restores the on-screen border width, rebuilds the handle, refreshes
        /// ink textures, raises the completed event and closes the history batch.
        /// </summary>
        private void OnInteractionCompleted(InteractingUser manipulatingUser, Point? manipulatorPosition)
        {
            // Dividing by the accumulated scale cancels the hull's scaled render transform: a
            // 2-unit pen at scale 4 becomes 0.5, which renders as 2 again.
            _convexHull.StrokeThickness = _borderSize / _accumulatedScale;
            _convexHull.HitBorderThickness = _hitBorderThickness / _accumulatedScale;
            // The handle is recreated only if one existed, which Starting had hidden. Recreating
            // it picks up the current selection and the hull's new centre.
            if (_selectionHandle != null)
            {
                DisposeSelectionHandle();
                CreateSelectHandler();
            }

            // Ink viewers re-render their cached texture once the transform is final, not during
            // every move.
            foreach (var selectedElement in Selectables)
            {
                if (selectedElement is ViewerContainer viewerContainer) {
                    if (viewerContainer.MetaViewer is InkViewer { } inkViewer) {
                        inkViewer.PostUpdateRenderAsTexture();
                    }
                }
            }

            MetaContainerTransformationRoutedEvents.
                RaiseTransformationCompletedEvent(_convexHull, SelectedElements.OfType<MetaContainer>().ToList(),
                    manipulatorPosition, UserContext.CurrentDevice);
            // Runs for injected manipulations too, so it also closes a batch left open by
            // OnDuplicateSelection.
            HistoryManager.Instance.EndBatch(manipulatingUser);
        }

        /// <summary>
        /// Appends the move offset to the hull's transform. The handle lives on the menu canvas, so
        /// its offset is divided by the wall's current space scale: an offset of 10 at scale 2
        /// moves it by 5.
        /// </summary>
        private void OnSelectionMoved(object sender, SelectionMovedEventArgs e, Point? manipulatorPosition)
        {
            var matrix = _convexHull.RenderTransform.Value;
            matrix.Translate(e.Offset.X, e.Offset.Y);
            _convexHull.RenderTransform = new MatrixTransform(matrix);
            _appliedTransform = new MatrixTransform(matrix);
            if (_selectionHandle != null)
            {
                matrix = _selectionHandle.RenderTransform.Value;
                matrix.Translate(e.Offset.X * (1/MainView.Instance.uxWallView.GetCurrentSpaceScale()), e.Offset.Y * (1/MainView.Instance.uxWallView.GetCurrentSpaceScale()));
                _selectionHandle.RenderTransform = new MatrixTransform(matrix);
            }
            // GetCornerCoordinates maps the new positions back through the inverse hull transform,
            // so the hull's data stays in its untransformed space.
            RebuildConvexHull();

            MetaContainerTransformationRoutedEvents.
                RaiseTransformationChangedEvent(_convexHull, SelectedElements.OfType<MetaContainer>().ToList(),
                    manipulatorPosition, UserContext.CurrentDevice);
        }

        
        /// <summary>
        /// Scales the hull about the event's centre, keeping the hull transform and
        /// _appliedTransform in step. It also multiplies the factor into _accumulatedScale for
        /// later stroke correction.
        /// </summary>
        private void OnSelectionScaled(object sender, SelectionScaledEventArgs e)
        {
            var matrix = _convexHull.RenderTransform.Value;
            matrix.ScaleAt(e.UniformScale, e.UniformScale, e.Center.X, e.Center.Y);
            _convexHull.RenderTransform = new MatrixTransform(matrix);

            _accumulatedScale *= e.UniformScale;

            _appliedTransform = new MatrixTransform(matrix);
            RebuildConvexHull();
        }

        /// <summary>
        /// Unhooks all base and manipulator events, disposes the manipulator and removes the hull.
        /// A second call finds the behavior and handle already null and does nothing more.
        /// </summary>
        private void OnSelectionRemoved(object sender, EventArgs e)
        {
            SelectionChanged -= OnSelectionChanged;
            SelectionMoved -= OnSelectionMoved;
            SelectionScaled -= OnSelectionScaled;
            SelectionRemoved -= OnSelectionRemoved;
            SelectionFinished -= OnSelectionFinished;
            SelectedViewerExternallyChanged -= OnSelectedViewerExternallyChanged;

            if (_convexHullBehavior != null)
            {
                _convexHullBehavior.Starting -= Starting;
                _convexHullBehavior.Completed -= OnInteractionCompleted;
                _convexHullBehavior.ScaleSelection -= ScaleSelection;
                _convexHullBehavior.TranslateSelection -= TranslateSelection;
                _convexHullBehavior.Dispose();
                SelectionCanvas.Children.Remove(_convexHull);
                _convexHullBehavior = null;
                _convexHull = null;
            }
            DisposeSelectionHandle();
        }

        /// <summary>
        /// Removes the handle from the menu canvas, detaches its handlers and disposes it; it does
        /// nothing when no handle exists.
        /// </summary>
        private void DisposeSelectionHandle()
        {
            if (_selectionHandle != null)
            {
                MenuCanvas.Children.Remove(_selectionHandle);
                _selectionHandle.ColorSelection -= OnColorSelection;
                _selectionHandle.RemoveSelection -= OnRemoveSelection;
                _selectionHandle.DuplicateSelection -= OnDuplicateSelection;
                _selectionHandle.GroupSelection -= OnCommandGroupSelection;
                _selectionHandle.CutSelection -= OnCutSelection;
                _selectionHandle.CopySelection -= OnCopySelection;
                _selectionHandle.ExportSelection -= OnExportSelection;
                _selectionHandle.CmdEdit.ExecuteTargets -= OnEditSelection;
                _selectionHandle.CmdEdit.CanExecuteTargets -= OnCanEditSelection;
                _selectionHandle.CmdPrint.ExecuteTargets -= OnPrintSelection;
                _selectionHandle.CmdPrint.CanExecuteTargets -= OnCanPrintSelection;
                _selectionHandle.CmdRemoveFromGroup.ExecuteTargets -= OnRemoveSelectionFromGroup;
                _selectionHandle.CmdRemoveFromGroup.CanExecuteTargets -= OnCanRemoveSelectionFromGroup;
                _selectionHandle.CmdToText.CanExecuteTargets -= OnCanConvertSelectionToText;
                _selectionHandle.CmdToText.ExecuteTargets -= OnConvertSelectionToText;
                _selectionHandle.CmdEditLink.CanExecuteTargets -= OnCanEditLink;
                _selectionHandle.CmdEditLink.ExecuteTargets -= OnEditLink;
                _selectionHandle.Dispose();
                _selectionHandle = null;
            }
        }

        /// <summary>
        /// An empty selection is treated as removal. Otherwise the handle is built, and
        /// CreateSelectHandler's index of Selectables[0] relies on this non-empty check.
        /// </summary>
        private void OnSelectionFinished(object sender, EventArgs e)
        {
            if (Selectables.Count == 0)
            {
                OnSelectionRemoved(this, new EventArgs());
                return;
            }
            CreateSelectHandler();
        }

        /// <summary>
        /// The rebuild is queued on the hull's dispatcher instead of running inline; the returned
        /// task is discarded by Forget.
        /// </summary>
        private void OnSelectedViewerExternallyChanged(object sender, EventArgs e) {
            _convexHull.Dispatcher
                       .InvokeAsync(RebuildConvexHull)
                       .Forget();
        }

        /// <summary>
        /// Builds the context handle from the current selection: dominant colour, group options,
        /// single or live state, and which semantic-type conversions apply.
        /// </summary>
        private void CreateSelectHandler()
        {
            if (MainView.Instance == null) throw new InvalidOperationException("MainView.Instance is null");
            if (_appliedTransform == null) throw new InvalidOperationException("_appliedTransform is null");

            var mostFrequentViewerColorInSelection = GetMostFrequentViewerColorInSelection();
            bool showAddToGroup = CanRemoveSelectionFromGroup();
            bool isSingleSelection = Selectables.Count == 1;
            // Live state is read from the first selectable only, so it applies to the whole
            // selection only when that element is a live ink viewer.
            bool isLiveItem = Selectables[0] is ViewerContainer container && container.MetaViewer is InkViewer viewer && viewer.Item.IsLive;

            // The last three flags are, in order: any item that is not a mindmap item, not in an
            // existing group and not a shape; the same test for landmark; and any item that is a
            // landmark or mindmap item.
            _selectionHandle = new SelectionHandle(mostFrequentViewerColorInSelection, showAddToGroup, isSingleSelection,
                isLiveItem,true,
                Selectables.Any(
                    (selectable) => !SemanticTypes.IsMindmapItem(selectable.Item) && !(MainView.Instance.uxWallView.GroupManager.IsInExistingGroup(selectable.Item)) && !selectable.Item.IsShape),
                Selectables.Any(
                    (selectable) => !SemanticTypes.IsLandmarkItem(selectable.Item) && !(MainView.Instance.uxWallView.GroupManager.IsInExistingGroup(selectable.Item)) && !selectable.Item.IsShape),
                Selectables.Any(
                    (selectable) => (SemanticTypes.IsLandmarkItem(selectable.Item) || SemanticTypes.IsMindmapItem(selectable.Item))))
            {
                // Grouping needs at least two items that are neither mindmap nor landmark, and no
                // element that is a stack or sits in one. Two notes plus a landmark count as 2 and
                // qualify if no stacks are involved.
                GroupOptionActivated =
                 ((SelectedElements.Count(elem => elem.Item.SemanticType != SemanticTypes.Mindmap && elem.Item.SemanticType != SemanticTypes.Landmark) >= 2)
                    && (!ElementOfSelectionIsInStack() && !ElementOfSelectionIsStack()))
            };


            _selectionHandle.ColorSelection += OnColorSelection;
            _selectionHandle.RemoveSelection += OnRemoveSelection;
            _selectionHandle.DuplicateSelection += OnDuplicateSelection;
            _selectionHandle.GroupSelection += OnCommandGroupSelection;
            _selectionHandle.CutSelection += OnCutSelection;
            _selectionHandle.CopySelection += OnCopySelection;
            _selectionHandle.ExportSelection += OnExportSelection;
            _selectionHandle.CmdEdit.ExecuteTargets += OnEditSelection; 
            _selectionHandle.CmdEdit.CanExecuteTargets += OnCanEditSelection;
            _selectionHandle.MakeMindmapSelection += OnMakeMindmapSelection;
            _selectionHandle.MakeLandmarkSelection += OnMakeLandmarkSelection;
            _selectionHandle.MakeNormalSelection += OnMakeNormalSelection;
            _selectionHandle.CmdStopLiveUpdate.ExecuteTargets += OnStopLiveUpdateSelection;
            _selectionHandle.CmdStopLiveUpdate.CanExecuteTargets += OnCanStopLiveUpdateSelection;
            _selectionHandle.CmdPrint.ExecuteTargets += OnPrintSelection;
            _selectionHandle.CmdPrint.CanExecuteTargets += OnCanPrintSelection;
            _selectionHandle.CmdRemoveFromGroup.ExecuteTargets += OnRemoveSelectionFromGroup;
            _selectionHandle.CmdRemoveFromGroup.CanExecuteTargets += OnCanRemoveSelectionFromGroup;
            _selectionHandle.CmdToText.CanExecuteTargets += OnCanConvertSelectionToText;
            _selectionHandle.CmdToText.ExecuteTargets += OnConvertSelectionToText;
            _selectionHandle.CmdToBackground.CanExecuteTargets += OnCanToBackground;
            _selectionHandle.CmdToBackground.ExecuteTargets += OnToBackground;
            _selectionHandle.CmdEditLink.CanExecuteTargets += OnCanEditLink;
            _selectionHandle.CmdEditLink.ExecuteTargets += OnEditLink;

            // Positioned before being added so it does not first appear at the canvas origin.
            UpdateSelectHandlerPosition();
            MenuCanvas.Children.Add(_selectionHandle);
        }

        /// <summary>
        /// Maps the hull centre through _appliedTransform, then from content space to the
        /// context-menu canvas, then subtracts half the handle size. A centre at (500,300) with a
        /// 100x60 handle puts its top-left at (450,270).
        /// </summary>
        private void UpdateSelectHandlerPosition()
        {
            if (_selectionHandle == null || _convexHull == null || MainView.Instance == null) return;

            var convexHull = _appliedTransform.Transform(_convexHull.HullCenter);
            var convexHullInGlobalSpace = MainView.Instance.uxWallView.uxContentSpace.TranslatePoint(convexHull, MainView.Instance.uxWallView.uxContextMenuCanvas);

            Point newHandlePosition = new Point(convexHullInGlobalSpace.X - _selectionHandle.Width / 2d,
                                              convexHullInGlobalSpace.Y - _selectionHandle.Height / 2d);

            _selectionHandle.RenderTransform = new TranslateTransform(newHandlePosition.X, newHandlePosition.Y);
        }

        /// <summary>
        /// Printing is always offered for a selection.
        /// </summary>
        private bool OnCanPrintSelection(object arg)
        {
            return true;
        }

        private void OnPrintSelection(CommandParameterObject obj)
        {
            PrintSelection();
        }

        /// <summary>
        /// Edits the source link of the first selected item if it is a ContentSourceItem. The
        /// prompt repeats until the input is empty or parses as an absolute URI. A null answer
        /// leaves the source unchanged, while an empty or whitespace answer clears it.
        /// </summary>
        private async void OnEditLink(CommandParameterObject obj)
        {
            if(!(SelectedItems.First() is ContentSourceItem item))
            {
                return;
            }

            var device = UserContext.CurrentDevice;

            HistoryManager.Instance.BeginBatch(device.User);
            try
            {
                var newItemSource = string.Empty;
                do
                {
                    var currentSource = item.Source;
                    // With no current source, a link on the clipboard is offered as the default.
                    // Any exception from clipboard access is swallowed so the prompt still opens.
                    if (string.IsNullOrWhiteSpace(currentSource))
                    {
                        //Fetch url in clipboard
                        var handler = new UriLinkPasteHandler();
                        try
                        {
                            var dataObject = Clipboard.GetDataObject();
                            if (handler.CanHandleObject(dataObject))
                            {
                                currentSource = UriLinkPasteHandler.ExtractUri(dataObject)?.ToString();
                            }
                        }
                        catch { }
                    }
                    newItemSource = await MenuCanvas.AskForTextInput(CommonTx.SelectionContextMenu_Edit_Link_MessageBox_Text, currentSource);

                    if (newItemSource?.IndexOf("://") == -1 && !string.IsNullOrWhiteSpace(newItemSource))
                    {
                        newItemSource = $"http://{newItemSource}";
                    }
                }
                while (!string.IsNullOrWhiteSpace(newItemSource) && !Uri.TryCreate(newItemSource, UriKind.Absolute, out Uri _));
                if (string.IsNullOrWhiteSpace(newItemSource))
                {
                    if (!(newItemSource is null))
                    {
                        item.Source = string.Empty;
                    }
                }
                else
                {
                    item.Source = newItemSource;
                }
                // The selection is cleared whether the link changed or not.
                MainView.Instance.uxWallView.SelectionManager.ClearSelection(this);
            }
            finally
            {
                // Closed in finally so the batch ends even if the prompt throws.
                HistoryManager.Instance.EndBatch(device.User);
            }
        }

        /// <summary>
        /// Enabled only for exactly one selected item that is a ContentSourceItem.
        /// </summary>
        private bool OnCanEditLink(CommandParameterObject arg)
        {
            return SelectedItems.Count() == 1 && SelectedItems.First() is ContentSourceItem;
        }

        /// <summary>
        /// Needs an available recognizer and at least one selected ink item that has strokes.
        /// </summary>
        private bool OnCanConvertSelectionToText(object arg)
        {
            if (InkRecognitionExtensions.RecognizerAvailable())
            {
                return SelectedItems.Any(i => (i is InkItem) && ((InkItem) i).StrokeCollection.Count > 0);
            }
            return false;
        }

        /// <summary>
        /// Replaces each selected ink item whose strokes recognize to non-blank text with a
        /// TextItem in the same place and style. It shows progress feedback while this runs and
        /// clears the selection at the end.
        /// </summary>
        private async void OnConvertSelectionToText(CommandParameterObject obj)
        {
            var device = UserContext.CurrentDevice;

            HistoryManager.Instance.BeginBatch(device.User);
            try
            {
                using (_convexHull.ShowProcessingFeedbackDelayed(TimeSpan.Zero, CommonTx.ProgressFeedback_ConvertToText, CommonTx.ProgressFeedback_GeneralBridging1))
                {
                    // A snapshot, so the loop does not enumerate SelectedItems while items are
                    // being replaced.
                    var selection = SelectedItems.ToArray();
                    foreach (var inkItem in selection.Where(i => i is InkItem).Cast<InkItem>())
                    {
                        // Recognition uses the item's rotation. A blank result leaves that ink
                        // item as it is.
                        var text = await inkItem.StrokeCollection.ToTextAsync(new RotateTransform(inkItem.Rotation));
                        if (!string.IsNullOrWhiteSpace(text))
                        {
                            // The text item takes the sketch font, a line height derived from the
                            // strokes, and the ink item's position, hierarchy, semantic type and
                            // parent-edge styling.
                            var newTextItem = new TextItem(text, SketchFont.Name, inkItem.StrokeCollection.GetLineHeight(),
                                0, 0, inkItem.Source, inkItem.Rotation)
                            {
                            ColorID = inkItem.ColorID,
                            Position = inkItem.Position,
                            ImportanceLevel = inkItem.ImportanceLevel,
                            SourceApplication = inkItem.SourceApplication,
                            Parent = inkItem.Parent,
                            SemanticType = inkItem.SemanticType,
                            ScaleFactor = inkItem.ScaleFactor,
                            Reactions = inkItem.Reactions,
                            ParentEdgeColorID = inkItem.ParentEdgeColorID,
                            ParentEdgeStyleID = inkItem.ParentEdgeStyleID,
                            ParentEdgeDashStyleID = inkItem.ParentEdgeDashStyleID,
                            ParentEdgeOriginIcon = inkItem.ParentEdgeOriginIcon,
                            ParentEdgeTargetIcon = inkItem.ParentEdgeTargetIcon
                        };
                        newTextItem.UpdateSize();

                            // Reassigned to the device captured before the first await, so
                            // ReplaceItem runs with the device the batch was started for.
                            UserContext.CurrentDevice = device;
                            ViewModelManager.Instance.ActiveViewModel.ReplaceItem(inkItem, newTextItem);
                        }
                    }

                    Clear();
                }
            }
            finally
            {
                HistoryManager.Instance.EndBatch(device.User);
            }
        }

        /// <summary>
        /// Enabled for a non-empty selection that contains no ItemStack.
        /// </summary>
        private bool OnCanToBackground(CommandParameterObject arg)
        {
            return SelectedItems.All(i => !(i is ItemStack)) && SelectedItems.Any();
        }

        /// <summary>
        /// Sends all selected items to the background in one batch and reports how many were moved.
        /// </summary>
        private void OnToBackground(CommandParameterObject obj)
        {
            var user = UserContext.CurrentUser;
            HistoryManager.Instance.BeginBatch(user);
            try
            {
                ViewModelManager.Instance.ActiveViewModel.ToBackground(this.SelectedItems);
                TelemetryHelper.Instance.TrackSendToBackground(this.SelectedItems.Count());
                Clear();
            }
            finally
            {
                HistoryManager.Instance.EndBatch(user);
            }
        }

        /// <summary>
        /// Editing needs a single ViewerContainer. Ink viewers are always editable, text viewers
        /// only when their item allows it, and every other viewer type is not.
        /// </summary>
        private bool OnCanEditSelection(object arg)
        {
            if (Selectables.Count == 1)
            {
                if (Selectables[0] is ViewerContainer { } viewerContainer )
                {
                    if (!(viewerContainer.MetaViewer is InkViewer))
                    {
                        if (viewerContainer.MetaViewer is TextViewer { } textViewer)
                        {
                            return textViewer.Item.CanBeEdited;
                        }

                        return false;
                    }

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The cast is sound because OnCanEditSelection has just confirmed a single
        /// ViewerContainer. The selection is cleared before edit mode is switched on.
        /// </summary>
        private void OnEditSelection(CommandParameterObject obj) {
            if (OnCanEditSelection(obj)) {
                var item = Selectables
                           .FirstOrDefault(
                             selectable => selectable is ViewerContainer { MetaViewer: { } });
                if (item == null) return;

                Clear();
                HistoryManager.Instance.BeginBatch(UserContext.CurrentUser);
                ((ViewerContainer) item).MetaViewer.EditMode = true;
            }
        }

        /// <summary>
        /// True only for a single selected ink viewer whose item is still live.
        /// </summary>
        private bool OnCanStopLiveUpdateSelection(CommandParameterObject arg)
        {
            if (Selectables.Count == 1)
            {
                if (Selectables[0] is ViewerContainer viewerContainer)
                {
                    if (viewerContainer.MetaViewer is InkViewer inkViewer)
                    {
                        return inkViewer.Item.IsLive;
                    }
                }
                return false;
            }
            return false;
        }

        /// <summary>
        /// Clears the selection, then stops live updates on that single ink viewer.
        /// </summary>
        private void OnStopLiveUpdateSelection(CommandParameterObject obj)
        {
            if (OnCanStopLiveUpdateSelection(obj))
            {
                var selectedItems = Selectables[0];
                if (selectedItems is ViewerContainer viewerContainer)
                {
                    if (viewerContainer.MetaViewer is InkViewer inkViewer)
                    {
                        Clear();
                        inkViewer.StopLiveUpdates();
                    }
                }
            }
        }

        private void OnExportSelection(object sender, DeviceEventArgs e)
        {
            ExportSelection();
        }

        /// <summary>
        /// Copies with the cut flag set, then deletes the selection.
        /// </summary>
        private void OnCutSelection(object sender, DeviceEventArgs e)
        {
            CopyToClipboard(cut:true);
            DeleteSelection();
        }

        private void OnCopySelection(object sender, DeviceEventArgs e)
        {
            CopyToClipboard();
        }

        /// <summary>
        /// Copies the prepared items, with the selection's Center passed as the reference point.
        /// </summary>
        private void CopyToClipboard(bool cut = false)
        {
            var itemsForCopying = PrepareSelectionForCopy();
            ClipboardExporter.CopyToClipboard(itemsForCopying, Center, cut : cut );
        }

        /// <summary>
        /// Builds the list to copy. A stack whose children are all selected replaces those children
        /// and is inserted at the index of the first child met. A partly selected stack keeps its
        /// children as single items. A mindmap item with hidden direct children gets its hidden
        /// descendants appended. For a stack S of A,B, the list [A,B,C] becomes [S,C].
        /// </summary>
        private List<ContentItem> PrepareSelectionForCopy()
        {
            var copyList = new List<ContentItem>(SelectedItems);
           
            for (int i = 0; i < copyList.Count; i++)
            {
                var contentItem = copyList[i];
                var stack = MainView.Instance.uxWallView.ViewModel.GetItemStackByChild(contentItem);
                if (stack != null)
                {
                    bool addStack = true;

                    // One missing child is enough to copy the stack's selected children
                    // individually.
                    foreach (var child in stack.Stack)
                    {
                        if (!copyList.Contains(child))
                        {
                            addStack = false;
                            break;
                        }
                    }
                    if (addStack)
                    {
                        foreach (var child in stack.Stack)
                        {
                            copyList.Remove(child);
                        }
                        // The removed children include the item at i, so inserting at i keeps the
                        // stack where its first child was. Items appended later are still visited,
                        // because Count is read on each pass.
                        copyList.Insert(i, stack);
                    }
                }
                else if (contentItem.SemanticType == SemanticTypes.Mindmap)
                {
                    // Only mindmap items whose node has at least one hidden direct child pull in
                    // descendants.
                    if (GetSelectable(contentItem) is IMindMapNode mindMapNode)
                    {
                        if (mindMapNode.ChildNodes.Any(child => !child.IsNodeVisible))
                        {
                            AddChildNodes(mindMapNode, copyList);
                        }
                    }
                }
            }

            return copyList;
        }

        /// <summary>
        /// Depth-first over hidden ViewerContainer children only. A hidden node's descendants are
        /// added before the node itself, and items already in the list are skipped. Visible
        /// children are not descended into.
        /// </summary>
        private void AddChildNodes(IMindMapNode container, ICollection<ContentItem> contentItemList)
        {
            if (container == null || container.ChildNodes.All(child => child.IsNodeVisible))
            {
                return;
            }

            foreach (var child in container.ChildNodes.OfType<ViewerContainer>().Where(child => !child.IsNodeVisible))
            {
                AddChildNodes(child, contentItemList);

                if (!contentItemList.Contains(child.Item))
                {
                    contentItemList.Add(child.Item);
                }
            }
        }

        private void OnRemoveSelection(object sender, DeviceEventArgs e)
        {
            DeleteSelection();
        }

        /// <summary>
        /// Duplicates the prepared selection and selects the visible copies. The copies are offset
        /// 20 units upward by default, or moved so the hull centre lands under the device's touch
        /// point. On a touch-down the new adorner gets an injected down event and the batch stays
        /// open. Starting skips BeginBatch for injected input and OnInteractionCompleted ends a
        /// batch, so that drag can close it; otherwise the batch is ended here.
        /// </summary>
        private void OnDuplicateSelection(object sender, DeviceEventArgs e)
        {
            HistoryManager.Instance.BeginBatch(UserContext.CurrentUser);

            var itemsToCopy = PrepareSelectionForCopy();
            var items = ViewModelManager.Instance.ActiveViewModel.DuplicateSelection(itemsToCopy);
            var offset = new Vector(0, -20);
            if (e.Device != null)
            {
                //use device location to calculate the offset if it is available
                var convexHullTransform = Point.Multiply(_convexHull.HullCenter, _convexHull.RenderTransform.Value);
                // The hull centre is taken through the hull's current render transform so it
                // matches the touch position on SelectionCanvas.
                offset = e.Device.GetTouchPoint(SelectionCanvas).Position - convexHullTransform;
            }

            var adorner = MainView.Instance.uxWallView.SelectionManager.SelectItems(UserContext.CurrentDevice, items.Where(item => item.IsVisible));
            adorner.TranslateSelection(offset, null);

            //don't clear the hijacked selection on injected manipulations
            if (e.Device?.GetTouchPoint(SelectionCanvas).Action == TouchAction.Down)
            {
                adorner._convexHullBehavior?.InjectDownAfterDuplicate(e.Device);
            }
            else
            {
                HistoryManager.Instance.EndBatch(UserContext.CurrentUser);
            }
        }

        /// <summary>
        /// Recolours all selected elements to the chosen colour id.
        /// </summary>
        private void OnColorSelection(object sender, ChangeColorEventArgs e)
        {
            RecolorElements(e.ColorId);
        }

        /// <summary>
        /// Groups the selected non-mindmap, non-landmark items into a pile while feedback is shown.
        /// The colour and items are captured before ClearSelection, since the selection is empty
        /// afterwards.
        /// </summary>
        private void OnCommandGroupSelection(object sender, DeviceEventArgs e)
        {
            if (!(Application.Current.MainWindow is MainWindow mainWindow)) {
                return;
            }
            using (mainWindow.UserNotifications.ShowProcessingFeedbackDelayed(FeedbackMessages.Grouping,
                FeedbackMessages.GeneralBridging1, FeedbackMessages.GeneralBridging2))
            {
                var mostFrequentColor = GetMostFrequentViewerColorInSelection();
                var contentItems = SelectedElements
                    .Where(selectable =>
                        selectable.Item.SemanticType != SemanticTypes.Mindmap && selectable.Item.SemanticType != SemanticTypes.Landmark)
                    .Select(viewer => viewer.Item).ToList();
                MainView.Instance.uxWallView.SelectionManager.ClearSelection(this);
                MainView.Instance.uxWallView.ViewModel.PileItems(contentItems, mostFrequentColor);
            }
        }

        /// <summary>
        /// Removing from a group is offered when any selected element sits in a stack.
        /// </summary>
        private bool CanRemoveSelectionFromGroup()
        {
            var elementOfSelectionIsInStack = ElementOfSelectionIsInStack();

            return elementOfSelectionIsInStack;
        }

        private bool OnCanRemoveSelectionFromGroup(object arg)
        {
            return CanRemoveSelectionFromGroup();
        }

        /// <summary>
        /// Pulls each selected item that belongs to a stack out of it. The selection is cleared and
        /// the batch ended in finally, even if a removal throws.
        /// </summary>
        private void OnRemoveSelectionFromGroup(CommandParameterObject obj)
        {
            if (CanRemoveSelectionFromGroup())
            {
                HistoryManager.Instance.BeginBatch(UserContext.CurrentUser);

                try
                {
                    foreach (var selectable in SelectedElements)
                    {
                        var childItem = selectable.Item;

                        if (childItem != null)
                        {
                            var stackItem = MainView.Instance.uxWallView.ViewModel.GetItemStackByChild(childItem);

                            if (stackItem != null)
                            {
                                MainView.Instance.uxWallView.ViewModel.RipItemOutOfStack(stackItem, childItem);
                            }
                        }
                    }
                }
                finally
                {
                    MainView.Instance.uxWallView.SelectionManager.ClearSelection(this);

                    HistoryManager.Instance.EndBatch(UserContext.CurrentUser);
                }
            }
        }

        /// <summary>
        /// Checks every element with no early exit; the result is true if any selected item has a
        /// parent stack.
        /// </summary>
        private bool ElementOfSelectionIsInStack()
        {
            var elementOfSelectionIsInStack = false;

            foreach (var selectable in SelectedElements)
            {
                if (MainView.Instance.uxWallView.ViewModel.GetItemStackByChild(selectable.Item) != null)
                {
                    elementOfSelectionIsInStack = true;
                }
            }

            return elementOfSelectionIsInStack;
        }

        /// <summary>
        /// True if any selected item is itself an ItemStack.
        /// </summary>
        private bool ElementOfSelectionIsStack()
        {
            var elementOfSelectionIsStack = false;

            foreach (var selectable in SelectedElements)
            {
                if (selectable.Item is ItemStack)
                {
                    elementOfSelectionIsStack = true;
                }
            }

            return elementOfSelectionIsStack;
        }

        /// <summary>
        /// Turns eligible items into mindmap items, skipping those already mindmap, grouped or
        /// shapes. Each one is detached from its parent and has its parent-edge style reset, with
        /// -1 or null meaning unset. The selection is cleared afterwards.
        /// </summary>
        private void OnMakeMindmapSelection(object sender, DeviceEventArgs e)
        {
            HistoryManager.Instance.BeginBatch(UserContext.CurrentUser);
            foreach (ContentItem item in SelectedItems)
            {
                if(item.SemanticType != SemanticTypes.Mindmap && !(MainView.Instance.uxWallView.GroupManager.IsInExistingGroup(item)) && !(item.IsShape))
                {
                    item.Parent = null;
                    item.SemanticType = SemanticTypes.Mindmap;

                    // Remove the style of the parent edge
                    item.ParentEdgeColorID = -1;
                    item.ParentEdgeDashStyleID = -1;
                    item.ParentEdgeStyleID = -1;
                    item.ParentEdgeTargetIcon = null;
                    item.ParentEdgeOriginIcon = null;
                }
            }
            MainView.Instance.uxWallView.SelectionManager.ClearSelection(this);
            HistoryManager.Instance.EndBatch(UserContext.CurrentUser);
        }

        /// <summary>
        /// Every item that is not already normal is converted, including grouped items and shapes,
        /// and loses its parent and parent-edge styling.
        /// </summary>
        private void OnMakeNormalSelection(object sender, DeviceEventArgs e)
        {
            HistoryManager.Instance.BeginBatch(UserContext.CurrentUser);
            foreach (var item in SelectedItems)
            {
                if (item.SemanticType != SemanticTypes.Normal)
                {
                    item.SemanticType = SemanticTypes.Normal;
                    item.Parent = null;

                    // Remove the style of the parent edge
                    item.ParentEdgeColorID = -1;
                    item.ParentEdgeDashStyleID = -1;
                    item.ParentEdgeStyleID = -1;
                    item.ParentEdgeTargetIcon = null;
                    item.ParentEdgeOriginIcon = null;

                }
            }
            MainView.Instance.uxWallView.SelectionManager.ClearSelection(this);
            HistoryManager.Instance.EndBatch(UserContext.CurrentUser);
        }

        /// <summary>
        /// Same filter as the mindmap conversion, but the parent-edge style fields are left
        /// unchanged.
        /// </summary>
        private void OnMakeLandmarkSelection(object sender, DeviceEventArgs e)
        {
            HistoryManager.Instance.BeginBatch(UserContext.CurrentUser);
            foreach (var item in SelectedItems)
            {
                if (item.SemanticType != SemanticTypes.Landmark && !(MainView.Instance.uxWallView.GroupManager.IsInExistingGroup(item)) && !(item.IsShape))
                {
                    item.Parent = null;
                    item.SemanticType = SemanticTypes.Landmark;
                }
            }
            MainView.Instance.uxWallView.SelectionManager.ClearSelection(this);
            HistoryManager.Instance.EndBatch(UserContext.CurrentUser);
        }

        /// <summary>
        /// Returns a selectable's corners relative to SelectionCanvas, falling back to its item
        /// bounds. When the hull has a non-identity transform the corners are mapped through its
        /// inverse, so a hull translated by (30,0) turns (130,50) into (100,50). If the transform
        /// cannot be inverted, Inverse is null and the points are kept as they are.
        /// </summary>
        private IEnumerable<Point> GetCornerCoordinates(ISelectable selectable)
        {
            if (selectable == null) {
                throw new ArgumentNullException("selectable");
            }
            var points = selectable.GetCornerCoordinates(SelectionCanvas) ?? selectable.Item.ItemBounds.GetCornerPoints();

            //Map from contetSpace to ConvexHullSpace
            if (_convexHull != null && !Equals(_convexHull.RenderTransform, Transform.Identity))
            {
                var inverseConvexHullTransform = _convexHull.RenderTransform.Inverse;

                return points?.Select(p => inverseConvexHullTransform?.Transform(p) ?? p)
                              .ToList();
            }
            return points;
        }
    }
}
