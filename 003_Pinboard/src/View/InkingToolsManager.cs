using System;
using System.Windows;
using System.Windows.Input;
using Pinboard.Properties;
using Pinboard.View.Viewer;
using InputFramework.DeviceDriver;
using InputFramework.MultiUserControls.Controls;
using InputFramework.MultiUserControls.Ink;
using InputFramework.MultiUserControls.Ink.Tools;
using InputFramework.MultiUserControls.Utilities;
using InputFramework.WPFDevices;

namespace Pinboard.View
{
    /// <summary>
    /// A manager which is turning pen to eraser (either temporary or fix) in case the user
    /// switches the side of his Pen (this is off course only possible with certain Pens).
    /// </summary>
    internal partial class InkingToolsManager
    {
        /// <summary>
        /// Contacts wider than this (strictly greater) count as a palm and get the palm eraser
        /// size.
        /// </summary>
        private const int MinPalmEraserContactSize = 10;
        private readonly WallView _wallView;

        public InkInputManager InkInputManager { get; }

        /// <summary>
        /// Creates a new InkingToolsManager.
        /// You also have to provide the root framework element of the main window.
        /// </summary>
        /// <param name="visualRoot">Root visual element of the main window.</param>
        /// <param name="wallView">Wall view for access on decals.</param>
        public InkingToolsManager(FrameworkElement visualRoot, WallView wallView)
        {
            // ChooseInkCanvas and DetermineNoteScaleFactor dereference the wall view on every
            // stroke, so a null one fails here instead.
            _wallView = wallView ?? throw new ArgumentNullException(nameof(wallView));

            // VisualRoot is replaced by the wall view's root, so the visualRoot argument only
            // reaches the InkInputManager constructor.
            InkInputManager = new InkInputManager(visualRoot)
                              {
                                  HandleTouchLikeStylus = false,
                                  VisualRoot = wallView.uxRoot,
                              };

            // Runs before every down event. The eraser check comes first, so a flipped pen erases
            // even while a PenTool is active; otherwise pen settings are reread on each stroke.
            InkInputManager.NotifyBeforeProcessingDownEvent += (s, a) =>
                {
                    // Only WPFTouchPointDevice supplies pointer properties; other touch devices
                    // yield null and fall through to the pen branch.
                    var properties = (a.TouchEventArgs.TouchDevice as WPFTouchPointDevice)?.GetIFTouchPoint(null).Properties;
                    if (properties?.IsEraser == true)
                    {
                        // Automatically turn pen to eraser while eraser is active
                        SwitchToEraserUntilUp(a, properties.Value);
                    }
                    else if (a.Device.ActiveTool is PenTool pen)
                    {
                        // Update stroke thickness and strokethicknesstype
                        UpdatePenToolProperties(pen);
                    }
                };
            InkInputManager.ChooseInkCanvas = ChooseInkCanvas;
        }

        private void SwitchToEraserUntilUp(InputDeviceAndTouchEventArgs a, PointerPointProperties properties)
        {
            // The brush is sized only when the device returns an ErasePointTool; any other result
            // leaves the tool as returned.
            if (((InkInputDevice) a.Device).TemporaryActivateTool(typeof(ErasePointTool)) is ErasePointTool temporaryActivateTool)
            {
                // A wide contact or any multi-touch device uses the palm size; only a narrow
                // contact on a single-touch device uses the pen eraser size.
                if (properties.ContactRect.Width > MinPalmEraserContactSize || TouchDeviceHelper.IsMultiTouchDevice(a.TouchEventArgs.TouchDevice))
                {
                    temporaryActivateTool.BrushDimensionInPercent = Settings.Default.PalmEraserSize;
                }
                else
                {
                    temporaryActivateTool.BrushDimensionInPercent = Settings.Default.PenEraserSize;
                }
            }
        }

        /// <summary>
        /// Returns null when no canvas applies. The checks run in order: border, wall root, canvas
        /// source, canvas sender, then the nearest InkCanvas ancestor.
        /// </summary>
        private InkCanvas ChooseInkCanvas(object sender, TouchEventArgs args)
        {
            if (args.RoutedEvent == UIElement.TouchDownEvent)
            {
                if (args.OriginalSource is System.Windows.Controls.Border)
                {
                    // User clicked on ink border (corner)
                    var inkViewer = VisualHelper.GetFirstParentOfType((DependencyObject) args.OriginalSource, typeof(InkViewer)) as InkViewer;
                    // Borders of a viewer that is missing or not in edit mode start no stroke.
                    if (inkViewer == null || inkViewer.EditMode == false)
                    {
                        return null;
                    }
                    return inkViewer.InnerInkCanvas;
                }

                if (args.OriginalSource == _wallView.uxRoot)
                {
                    // Click on stroke at decal
                    return _wallView.uxMetaStrokeContainer;
                }

                if (args.OriginalSource is InkCanvas currentInkCanvas)
                {
                    // Stroke was started
                    return currentInkCanvas;
                }
                if (sender is InkCanvas overInkCanvas )
                {
                    // Erasing with Mouse
                    return overInkCanvas;
                }

                if (args.OriginalSource is FrameworkElement element)
                {
                    // Null if no InkCanvas lies above the element; the cast passes null through.
                    var inkCanvas = VisualHelper.GetFirstParentOfType(element, typeof(InkCanvas));
                    return (InkCanvas) inkCanvas;
                }
                if (args.OriginalSource is FrameworkContentElement contentElement)
                {
                    // A FrameworkContentElement is not a visual, so the search starts at its
                    // logical parent.
                    var inkCanvas = VisualHelper.GetFirstParentOfType(contentElement.Parent, typeof(InkCanvas));
                    return(InkCanvas) inkCanvas;
                }
            }
            else
            {
                // When stroke already started, it can be routedtothescrollviewer and is null here
                return ((InkInputDevice) sender).PrimaryInkCanvas;
            }
            // Down events from any other source type receive no canvas.
            return null;
        }

        private void UpdatePenToolProperties(PenTool penTool)
        {
            penTool.SimplificationAttributes.IsEnabled = false;
            penTool.DefaultDrawingAttributes.FitToCurve = Settings.Default.StrokeFitToCurve;

            var currentInkCanvas = penTool.Device.PrimaryInkCanvas;
            // A thickness set on the canvas wins. It skips the scale factor and leaves
            // StrokeThicknessType at its previous value.
            if (TryGetStrokeThicknessFromInkCanvas(currentInkCanvas, out var strokethickness))
            {
                penTool.BrushDimensionInPercent = strokethickness / PenTool.DefaultBrushMultiplier;
                return;
            }

            var inkInputDevice = penTool.Device;
            var noteScaleFactor = DetermineNoteScaleFactor(currentInkCanvas);
            // Device types other than mouse and stylus keep their current tool values.
            if (inkInputDevice.Device.DeviceType == DeviceType.Mouse)
            {
                penTool.StrokeThicknessType = Settings.Default.Mouse_StrokeRenderingType;
                // With a thickness setting of 4 and a scale factor of 2, the dimension is 8 /
                // DefaultBrushMultiplier.
                penTool.BrushDimensionInPercent = Settings.Default.Mouse_StrokeThickness / PenTool.DefaultBrushMultiplier * noteScaleFactor;
            }
            else if (inkInputDevice.Device.DeviceType == DeviceType.Stylus)
            {
                // We now make a difference between a Bluetooth pen and a PixelSense input pen. Only this "input pen" does have the capabilities of the pressure senstitive output.
                // Only the input pen of the PixelSense can be used as an eraser, there have no buttons at the stick.
                if (inkInputDevice.Device.DeviceUID.DeviceDriverID == 1L)
                {
                    penTool.StrokeThicknessType = Settings.Default.PenWithPressure_StrokeRenderingType;
                    penTool.BrushDimensionInPercent = Settings.Default.PenWithPressure_StrokeThickness / PenTool.DefaultBrushMultiplier * noteScaleFactor;
                }
                else
                {
                    penTool.StrokeThicknessType = Settings.Default.PenWithoutPressure_StrokeRenderingType;
                    penTool.BrushDimensionInPercent = Settings.Default.PenWithoutPressure_StrokeThickness / PenTool.DefaultBrushMultiplier * noteScaleFactor;
                }
            }
        }

        private double DetermineNoteScaleFactor(InkCanvas currentInkCanvas)
        {
            // Factor 1 for no canvas or the meta stroke container; otherwise the wall-to-canvas
            // transform scale times EditScaleFactor.
            return currentInkCanvas is null 
                   || currentInkCanvas == _wallView.uxMetaStrokeContainer 
                ? 1 
                : MatrixHelper.GetScaleFactor(((System.Windows.Media.Transform) _wallView.TransformToVisual(currentInkCanvas)).Value) * InkAndTextViewModel.EditScaleFactor;
        }
    }
}
