/*
 * Serializes selected pinboard items to the clipboard, both as a Pinboard transfer object and,
 * when a setting allows, as a bitmap. The static entry shows processing feedback, builds a fresh
 * exporter and reports uncaught errors in a dialog. The instance method converts each item with
 * the nested factory, which gives every element a new Guid and records the item's old Guid in a
 * shared map. That map is then used to rewrite parent ids and connection endpoints so the copy
 * refers only to its own elements. Both formats are collected in one DataObject, and each part
 * traps its own errors, so the clipboard still gets whatever succeeded.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using InputFramework.MultiUserControls.Dialogs;
using InputFramework.MultiUserControls.Resources.i18n;
using InputFramework.MultiUserControls.Utilities;
using InterchangeFormat.Common;
using InterchangeFormat.Common.Utilities;
using InterchangeFormat.Pinboard;
using InputFramework.WPFDevices;
using Pinboard.DataModel;
using Pinboard.Export;
using InputFramework.MultiUserControls;

namespace Pinboard.Utilities
{
    /// <summary>
    /// Exports an item to the clipboard in the Pinboard-specific format and as a flattend bitmap. The intended use is to
    /// export a list of selected items as on a cut/clipboard operation.
    /// </summary>
    public class ClipboardExporter
    {
        /// <summary>
        /// Maps the guids from the Pinboard content items to the guids of the {@link AbstractElement}s.
        /// </summary>
        private readonly Dictionary<Guid, AbstractElement> _guidReplacementMap = new Dictionary<Guid, AbstractElement>();

        // This class should not be instanced, because its only function is exporting the given elements in
        // the CopyToClipboard function.
        private ClipboardExporter() {}

        /// <summary>
        /// Exports the given elements to the system-wide clipboard. The exported data contains the selected elements both
        /// as a bitmap and as serialized content items.
        /// </summary>
        /// <param name="elements"> The elements. </param>
        /// <param name="position"> the position where the top left corner of the resulting bitmap is put on a pinboard</param>
        public static async void CopyToClipboard(List<ContentItem> elements, Point position, bool cut)
        {
            // Feedback and error dialogs both need the MainWindow; without it nothing is exported
            // and no error is shown.
            MainWindow window = Application.Current.MainWindow as MainWindow;
            if (window == null)
                return;

            try
            {
                // The feedback object is disposed when the using block ends, so it spans only the
                // synchronous export; the cut flag only selects the messages, and no item is
                // removed here.
                using (window.UserNotifications.ShowProcessingFeedbackDelayed(cut ? FeedbackWindow.FeedbackMessages.Cut : FeedbackWindow.FeedbackMessages.Copy,
                    cut ? FeedbackWindow.FeedbackMessages.CutBridging : FeedbackWindow.FeedbackMessages.CopyBridging,
                    FeedbackWindow.FeedbackMessages.GeneralBridging1)) {
                    // A new instance per call starts with an empty _guidReplacementMap; its Add
                    // calls would throw on Guids left over from an earlier export.
                    ClipboardExporter exporter = new ClipboardExporter();
                    exporter.CopyToClipboard(elements, position);
                }
            }
            catch (Exception e)
            {
                // As this is an async void method, the caller cannot await this dialog. Errors the
                // inner method does not trap itself, such as from Clipboard.SetDataObject, end up
                // here.
                await window.ShowExceptionAsync(CommonTx.Export_Error_Message_Export_failed__Show_more_information_,
                    CommonTx.Export_Error_Title_Export_failed, e);
            }
        }

        /// <summary>
        /// Performs the actual clipboard export. Both as the Pinboard-specific format and optionally as a
        /// bitmap. Don't call it from outside the class.
        /// </summary>
        /// <param name="elements"></param>
        /// <param name="position"></param>
        private void CopyToClipboard(List<ContentItem> elements, Point position)
        {
            // Filled by both try blocks below and put on the clipboard even when both of them
            // fail.
            DataObject dataObj = new DataObject();

            try
            {
                PinboardContentObject pinboardContentObject = new PinboardContentObject();

                foreach (ContentItem item in elements)
                {
                    // The factory also records the direct children of each stack in the map, so
                    // parents and edges pointing into a stack can be resolved.
                    AbstractElement element = AbstractElementFactory.Instance.CreateElement(item, position, _guidReplacementMap);
                    pinboardContentObject.Content.Add(element);
                }

                // Runs only after every item is converted, so a parent that comes later in the
                // list than its child is already in the map; the map turns the old parent Guid
                // into the new element's Guid.
                foreach (AbstractElement element in pinboardContentObject.Content)
                {
                    //if parent is not part of selection, move it to paperlayer
                    element.ParentId = _guidReplacementMap.ContainsKey(element.ParentId) ? _guidReplacementMap[element.ParentId].Guid : Guid.Empty;
                }

                //export edges
                List<ContentItem> visibleItems = new List<ContentItem>(elements.Where(item => !(item is ItemStack) || !((ItemStack) item).Collapsed));

                // Collapsed stacks are left out of the list passed to the connection query, so
                // their own connections are not requested.
                foreach (ItemConnection edge in ViewModelManager.Instance.ActiveViewModel.GetConnectionsOfItems(visibleItems, true))
                {
                    // An edge is kept only when both ends were exported, and its endpoints are
                    // rewritten to the new Guids, e.g. old A→B becomes newA→newB.
                    if (!_guidReplacementMap.ContainsKey(edge.OriginGUID) || !_guidReplacementMap.ContainsKey(edge.TargetGUID))
                        continue;
                    Guid fromGuid = _guidReplacementMap[edge.OriginGUID].Guid;
                    Guid toGuid = _guidReplacementMap[edge.TargetGUID].Guid;
                    Connection connection = new Connection(fromGuid, toGuid);
                    pinboardContentObject.Connections.Add(connection);
                }

                // Wraps the content together with the current device's UID as a string, then
                // stores it under PinboardTransferObject.PinboardMIME.
                var pbTransferObject = new PinboardTransferObject(UserContext.CurrentDeviceUID.ToString(), "Pinboard") { Object = pinboardContentObject };

                dataObj.SetData(PinboardTransferObject.PinboardMIME, pbTransferObject);
            }
            catch (Exception ex)
            {
                // Only traced, so the bitmap part still runs and the clipboard may end up with
                // just the image.
                System.Diagnostics.Trace.WriteLine("Could not copy selection. Exception: " + ex);
            }

            if (Properties.Settings.Default.Clipboard_EnableCopyAsBitmap) {
                try {
                    List<ContentItem> visibleItems = new List<ContentItem>(elements.Where(item => !(item is ItemStack) || !((ItemStack) item).Collapsed));
                    var connections = ViewModelManager.Instance.ActiveViewModel.GetConnectionsOfItems(visibleItems, true);
                    BitmapSource imgSource;

                    // Renders at 192 DPI, twice WPF's 96 DPI default, with no margin around the
                    // items.
                    new ImageExporter { Dpi = 192 }.Export(elements, connections, new Thickness(0), out imgSource);

                    if (imgSource != null) {
                        // The image format gets a copy blended with white by
                        // BitmapSourceHelper.Blend, while the PNG below is encoded from the
                        // unblended source.
                        dataObj.SetImage(BitmapSourceHelper.Blend(imgSource, System.Windows.Media.Colors.White));

                        PngBitmapEncoder encoder = new PngBitmapEncoder();
                        MemoryStream pgnStream = new MemoryStream();
                        encoder.Frames.Add(BitmapFrame.Create(imgSource));
                        encoder.Save(pgnStream);
                        dataObj.SetData("PNG", pgnStream);
                    }
                }
                catch(Exception ex) {
                    System.Diagnostics.Trace.WriteLine("Could not copy selection. Exception: " + ex);
                }
            }

            // Passing true asks the system to keep the data on the clipboard after the application
            // exits.
            Clipboard.SetDataObject(dataObj,true);
        }

        /// <summary>
        /// A Singleton-based factory that turns a ContentItem into an interchange AbstractElement,
        /// recursing through stacks.
        /// </summary>
        public class AbstractElementFactory : Singleton<AbstractElementFactory>
        {
            /// <summary>
            /// Only ink, text and stack items are supported, and any other type throws
            /// ArgumentOutOfRangeException. With a null map nothing is recorded.
            /// </summary>
            public AbstractElement CreateElement(ContentItem item, Point position, Dictionary<Guid, AbstractElement> guidReplacementMap = null)
            {
                AbstractElement element = null;

                switch (item)
                {
                    case InkItem inkItem: element = CreateInkElement(inkItem); break;
                    case TextItem textItem: element = CreateTextElement(textItem); break;
                    case ItemStack stackItem: element = CreateGroupElement(stackItem, position, guidReplacementMap); break;
                    default: throw new ArgumentOutOfRangeException("item");
                }

                // Only items that carry a source copy it; all others keep the element's default.
                if (item is ContentSourceItem sourceItem)
                    element.Source = sourceItem.Source;

                double x = item.Position.X;
                double y = item.Position.Y;

                Matrix scaleMatrix = new ScaleTransform(item.ScaleFactor, item.ScaleFactor).Value;
                Matrix translateMatrix = new TranslateTransform(x - position.X, y - position.Y).Value;
                Matrix rotationMatrix = new RotateTransform(item.Rotation).Value;

                // WPF matrices act on row vectors, so this product applies scale, then rotation,
                // then translation. For an item at (300,200) with scale 2, no rotation and
                // position (100,50), the local point (10,0) becomes (20,0) and then (220,150).
                Matrix transforamtion = Matrix.Multiply(Matrix.Multiply(scaleMatrix,rotationMatrix),translateMatrix);
                element.Transformation = transforamtion;
                element.Width = item.Width;
                element.Height = item.Height;
                element.ColorId = item.ColorID;
                element.IsShape = item.IsShape;
                element.IsVisible = item.IsVisible;
                element.SemanticType = item.SemanticType;
                element.ParentId = item.Parent != null ? item.Parent.GUID : Guid.Empty;
                element.Importance = item.ImportanceLevel;
                // The cast requires the style's ViewerFill to be a SolidColorBrush; any other
                // brush type throws InvalidCastException.
                element.Color = ((SolidColorBrush)new Utilities.ColorScheme.VisualNoteStyle(item).ViewerFill).Color;
                element.LeftChildNodesCollapsed = item.LeftChildNodesCollapsed;
                element.RightChildNodesCollapsed = item.RightChildNodesCollapsed;
                element.ParentEdgeStyleId = item.ParentEdgeStyleID;
                element.ParentEdgeDashStyleId = item.ParentEdgeDashStyleID;
                element.ParentEdgeColorId = item.ParentEdgeColorID;
                element.ParentEdgeOriginIcon = item.ParentEdgeOriginIcon;
                element.ParentEdgeTargetIcon = item.ParentEdgeTargetIcon;
                // The element gets a fresh Guid, and the map below links it to the item's Guid.
                element.Guid = Guid.NewGuid();

                guidReplacementMap?.Add(item.GUID, element);

                return element;
            }

            private InkElement CreateInkElement(InkItem inkItem)
            {
                InkElement element = new InkElement();

                // Cloned so the transforms below do not change the item's own strokes.
                System.Windows.Ink.StrokeCollection strokeCollection = inkItem.StrokeCollection.InnerStrokeCollection.Clone();

                double scaleFactor = SerializableStrokeCollection.REFERENCE_PAGE_WIDTH / Properties.Settings.Default.DefaultPageWidth;
                
                // Strokes first get the item's own stroke transformation, then are rescaled by the
                // ratio of REFERENCE_PAGE_WIDTH to the DefaultPageWidth setting; true also
                // transforms the stylus tips.
                strokeCollection.Transform(inkItem.StrokesTransformation, true);
                strokeCollection.Transform(new ScaleTransform(scaleFactor, scaleFactor).Value, true);

                element.Strokes = new SerializableStrokeCollection(strokeCollection);

                element.Url = inkItem.ImageSource;
                element.SourceUri = inkItem.Source;

                return element;
            }

            private TextElement CreateTextElement(TextItem textItem)
            {
                // The mimetype is fixed to text/plain, whatever the item holds.
                return new TextElement
                {
                    Text = textItem.Text,
                    FontFamily = textItem.FontFamily,
                    FontSize = textItem.FontSize,
                    Mimetype = "text/plain"
                };
            }

            private GroupElement CreateGroupElement(ItemStack stackItem, Point position, Dictionary<Guid, AbstractElement> guidReplacementMap = null)
            {
                GroupElement element = new GroupElement();
                foreach (ContentItem child in stackItem.Stack)
                {
                    // Children are built without the map and recorded here instead, so only this
                    // stack's direct children enter the map, and children of a nested stack are
                    // not recorded. Each child is placed relative to the same reference position.
                    var newelement = CreateElement(child, position);
                    guidReplacementMap?.Add(child.GUID, newelement);
                    element.Add(newelement);
                }

                element.IsCollapsed = stackItem.Collapsed;

                return element;
            }
        }
    }
}
