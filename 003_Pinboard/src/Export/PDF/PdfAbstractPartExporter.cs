/*
 * Draws a pinboard's content into PDF pages through PdfSharp's XGraphics. It renders notes with
 * pins, borders, reactions and link icons, along with ink strokes, images, text, group hulls,
 * connections with arrow heads and mind-map edges. RenderContentItem dispatches on the item's
 * type. A collapsed group is drawn as a stacked badge on the current page and then expanded, from
 * cloned items, onto a newly appended page, with document links joining the two. Derived exporters
 * must set ViewModel, which is used for every connection, item and stack lookup, and
 * PageTransform, whose scale is undone for landmark items, before calling the protected render
 * methods. WPF geometry from strokes, text and arrow-head resources becomes XGraphicsPath through
 * PathGeometry2XGraphicsPath.
 */
using InputFramework.MultiUserControls;
using InputFramework.MultiUserControls.Controls;
using InputFramework.MultiUserControls.Converter;
using InputFramework.MultiUserControls.Ink;
using InputFramework.MultiUserControls.Utilities;
using PdfSharp.Drawing;
using PdfSharp.Drawing.Layout;
using PdfSharp.Pdf;
using Pinboard.DataModel;
using Pinboard.MindMap;
using Pinboard.Utilities;
using Pinboard.Utilities.ColorScheme;
using PixelLab.Common;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Point = System.Windows.Point;
using Rect = System.Windows.Rect;
using Size = System.Windows.Size;
using Pinboard.Properties;
using Brushes = PdfSharp.Drawing.XBrushes;

namespace Pinboard.Export.PDF
{
    public abstract class PdfAbstractPartExporter
    {
        /// <summary>
        /// One resolver shared by every exporter instance; the static constructor registers the
        /// embedded icon, sketch and emoji font families with it once per process.
        /// </summary>
        private static readonly PdfFontResolver GlobalFontCollection = PdfFontResolver.Global;
        /// <summary>
        /// Read once per instance from settings and used only by GetScaledAndCompressedImage, which
        /// runs only when ScaleDownImages is true.
        /// </summary>
        private readonly double _scaleDownImagesDpi = Settings.Default.CompressedPDFExportDPI;

        //Pin and Groups have specific offsets and loook. Defined here for easy locating and adjustments.
        private const double StackedGroupHullOffset = 3;
        /// <summary>
        /// Outward rounding applied to an open group's hull, both when it is drawn and when
        /// connection lines are clipped against it in Intersect, so line ends meet the drawn edge.
        /// </summary>
        private const double GroupHullOffset = 20;
        /// <summary>
        /// Serves both as the pen width of group outlines and as the top margin a note gets when it
        /// shows no icon area and is not grouped.
        /// </summary>
        private const double GroupOutlineSize = 6;
        /// <summary>
        /// Height of the strip above a note that holds the pin, the reactions and the link icon; it
        /// is also the pin's diameter.
        /// </summary>
        private const double IconAreaBorder = 12.0;
        private const double IconAreaHalfBorder = 6.0;
        private const double MindMapBorderIconOffset = 2;
        private const double ReactionFontSize = 10.0;
        /// <summary>
        /// Added to both page dimensions of an expanded group page; it matches the 50-unit margin
        /// on each side that RenderGroupInNewPage applies through renderOffset (50 + 50 = 100).
        /// </summary>
        private const double GroupPagePadding = 100;
        /// <summary>
        /// Multiplied by the item's ScaleFactor to get the rasterizing scale for SVG images; an
        /// item at scale 2 is rasterized at 6.
        /// </summary>
        private const double SvgRasterizerDpiScale = 3.0;
        private const double GroupedNoteBorderSize = 3.0;

        //Page numbers
        private static readonly XRect PageNumberBounds = new XRect(5, 5, 100, 100);
        /// <summary>
        /// Each resource lookup is a settable static delegate, so callers can replace it; the
        /// defaults query Application.Current. A missing arrow-head resource yields null, and
        /// GetArrowHead turns that into an empty path.
        /// </summary>
        public static Func<string, PathGeometry> GetArrowHeadFunc { get; set; } = (arrowHeadString => Application.Current.TryFindResource(arrowHeadString) as PathGeometry);
        public static Func<string> GetPageNumbersFontNameFunc { get; set; } = () => Application.Current.TryFindResource("PageNumbers_FontName") as string;
        /// <summary>
        /// The `as double?` / `as Color?` casts fall back to the given default when the resource is
        /// absent or has a different type.
        /// </summary>
        public static Func<double> GetPageNumbersFontSizeFunc { get; set; } = () => Application.Current.TryFindResource("PageNumbers_FontSize") as double? ?? SystemFonts.MessageFontSize;
        public static Func<Color> GetPageNumbersColorFunc { get; set; } = () => Application.Current.TryFindResource("PageNumbers_Color") as Color? ?? Colors.Black;
        public static Func<double> GetMindMapBarSmallSizeFunc { get; set; } = () => Application.Current.TryFindResource("MindMapBorderSmallSize") as double? ?? 6.0;
        public static Func<double> GetMindMapBarLargeSizeFunc { get; set; } = () => Application.Current.TryFindResource("MindMapBorderLargeSize") as double? ?? 12.0;

        /// <summary>
        /// Shared by all exporters; it builds the curved mind-map edge geometry and places its
        /// arrow heads.
        /// </summary>
        public static MindMap.View.IEdgeRenderer MindMapEdgeRenderer { get; set; } = new MindMap.View.MindMapEdgeRenderer();
        /// <summary>
        /// The bar width is the small bar size multiplied by a factor from the item's tree depth;
        /// RenderNote draws the side bars with it, and RenderMindMapEdge and Intersect use it to
        /// move edge endpoints to the bars' outer edges.
        /// </summary>
        public static Func<ContentItem, double> GetMindMapBarWidthFunc { get; set; } = contentItem => GetMindMapBarSmallSizeFunc() * MindMap.View.NodeDepthBasedWidthMultiConverter.GetWidthMultiplyer(contentItem.GetTreeDepth());

        /// <summary>
        /// Must be assigned before any render call: connections, stack membership, note styles and
        /// pin rings are all looked up through it.
        /// </summary>
        protected IViewModel ViewModel;
        /// <summary>
        /// Only its scale factor is read; landmark text, strips and reactions are multiplied by its
        /// inverse so they keep a fixed size regardless of page zoom.
        /// </summary>
        protected Transform PageTransform;

        /// <summary>
        /// When true, each ink item's image is resampled to the settings DPI and re-encoded as PNG
        /// before being embedded.
        /// </summary>
        public bool ScaleDownImages { get; set; }
  
        /// <summary>
        /// Registers the embedded font families so PdfSharp can resolve them by the family name
        /// after '#', which is how RenderIcon and RenderTextItem name their fonts.
        /// </summary>
        static PdfAbstractPartExporter()
        {
            // Base pack URI of the running application; each family string is resolved relative to
            // it.
            var appUri = new Uri("pack://application:,,,/");

            var fontFamilies = new List<String>();
            fontFamilies.Add("/InputFramework.MultiUserControls;component/Resources/#jalnezo-ui-icons-centered");
            fontFamilies.Add("/InputFramework.MultiUserControls;component/Resources/#galrotix-ui-icons");
            fontFamilies.Add("/InputFramework.MultiUserControls;component/Resources/#Buxton Sketch");
            fontFamilies.Add("/InputFramework.MultiUserControls;component/Resources/#EmojiOneMozilla");
            fontFamilies.Add("/InputFramework.MultiUserControls;component/Resources/#Flowchart");

            // Each family is added inside its own try, so a font that fails to register is skipped
            // without stopping the others or failing type initialization.
            foreach (var fontFamily in fontFamilies)
                try
                {
                    GlobalFontCollection.Add(appUri, fontFamily);
                }
                catch (Exception) { }
        }

        protected PdfAbstractPartExporter()
        {
        }

        //Rendering
        protected void RenderContentItem(PdfDocument pdf, XGraphics gfx, int pageNumber, ContentItem item, Vector offset = default(Vector), bool forceOpenGroupRendering = false)
        {
            // Items with zero or negative width or height draw nothing, not even their note
            // background or web link.
            if (item.Width <= 0 || item.Height <= 0)
            {
                return;
            }
            // InkItem and TextItem each draw their own note first. An ItemStack draws its members
            // when it is open or when the caller forces it (the expanded group page does this).
            if (item is InkItem)
            {
                RenderInkItem(gfx, item as InkItem, offset);
            }
            else if(item is TextItem)
            {
                RenderTextItem(gfx, item as TextItem, offset);
            }
            else if(item is ItemStack)
            {
                // A collapsed stack is drawn as a badge that links to a new page. The badge must
                // be drawn first: pdf.PageCount + 1 is the one-based number that page will have
                // once RenderGroupInNewPage appends it.
                if (!(item as ItemStack).Collapsed || forceOpenGroupRendering)
                {
                    RenderGroupContent(pdf, gfx, pageNumber, offset, item as ItemStack);
                }
                else
                {
                    RenderStackedGroup(gfx, pageNumber, item as ItemStack, pdf.PageCount + 1, offset);
                    RenderGroupInNewPage(pdf, item as ItemStack, pageNumber);
                }
            }
            // This check sits outside the type chain, so any source item, whether ink or text,
            // also gets a clickable web link over its bounds after it has been drawn.
            if (item is ContentSourceItem)
            {
                RenderOriginLink(gfx, (ContentSourceItem)item, offset);
            }
           
        }

        /// <summary>
        /// Only open groups get a hull here; collapsed groups draw their own smaller hull in
        /// RenderStackedGroup. Forcing renders every group as open.
        /// </summary>
        protected void RenderGroupOutlines(XGraphics gfx, List<ItemStack> stack, Vector offset = default(Vector), bool forceOpenGroupRendering = false)
        {
            foreach (ItemStack group in stack)
            {
                if (!group.Collapsed || forceOpenGroupRendering)
                {
                    RenderGroupOutline(gfx, group, offset);
                }
            }
        }

        protected void RenderContentItems(XGraphics gfx, PdfDocument pdf, int pageNumber, Vector offset, List<ContentItem> contentItems)
        {
            foreach (ContentItem item in contentItems)
            {
                // Hidden items are skipped entirely, including their links. Members of an open
                // stack are drawn through RenderGroupContent with no visibility check.
                if (!item.IsVisible)
                {
                    continue;
                }
                RenderContentItem(pdf, gfx, pageNumber, item, offset);
            }
        }

        protected void RenderConnections(XGraphics gfx, Vector offset, List<ContentItem> itemsOnPage)
        {
            // Considers only the connections the view model returns for the items on this page,
            // then decides per connection whether both ends are visible.
            foreach (var itemConnection in ViewModel.GetConnectionsOfItems(itemsOnPage))
            {
                //Currently we don't support ghost connections
                if (!itemConnection.Active)
                {
                    continue;
                }

                var origin = ViewModel.GetContentItemByGUID(itemConnection.OriginGUID);
                var target = ViewModel.GetContentItemByGUID(itemConnection.TargetGUID);

                // A connection to an item inside a collapsed stack attaches to the stack badge
                // instead. Because of the else-if, only one end is redirected per connection: when
                // the origin is redirected, the target is left as it is.
                if (ViewModel.GetItemStackByChild(origin)?.Collapsed == true)
                {
                    origin = ViewModel.GetItemStackByChild(origin);
                }
                else if (ViewModel.GetItemStackByChild(target)?.Collapsed == true)
                {
                    target = ViewModel.GetItemStackByChild(target);
                }

                //Visibility checks
                if (!itemsOnPage.Contains(origin) && (!ViewModel.IsItemInAStack(origin) || !itemsOnPage.Contains(ViewModel.GetItemStackByChild(origin))))
                {
                    continue;
                }
                if (!itemsOnPage.Contains(target) && (!ViewModel.IsItemInAStack(target) || !itemsOnPage.Contains(ViewModel.GetItemStackByChild(target))))
                {
                    continue;
                }

                //We don't need to draw self-connections
                if (origin.Equals(target))
                {
                    continue;
                }
                
                //Need to find out if the connection belongs to a group(stack) and if we already rendered it as such
                if (origin is ItemStack && ((ItemStack)origin).Stack.Contains(target))
                {
                    continue;
                }

                if (target is ItemStack && ((ItemStack)target).Stack.Contains(origin))
                {
                    continue;
                }

                RenderConnection(gfx, itemConnection, origin, target, offset);
            }
        }

        /// <summary>
        /// Unpacks the stored style and head icons of a view-model connection; the duplicated
        /// connections of an expanded group page call the wider overload directly.
        /// </summary>
        private void RenderConnection(XGraphics gfx, ItemConnection connection, ContentItem origin, ContentItem target, Vector offset = default(Vector))
        {
            RenderConnection(gfx, connection.ColorID, connection.StyleID, connection.DashStyleID, connection.TargetIcon, connection.OriginIcon, origin, target, offset);
        }

        /// <summary>
        /// Draws a straight connection between the hull edges of two items. It clips the
        /// center-to-center segment to both hulls, shortens the stroke where heads are drawn, then
        /// draws the heads at the unshortened hull points. Intersect returns (0,0) when no hull
        /// edge crosses the segment.
        /// </summary>
        private void RenderConnection(XGraphics gfx, int colorId, int styleId, int dashStyleId, string targetIcon, string originIcon, ContentItem origin, ContentItem target, Vector offset = default(Vector))
        {
            var visualNoteStyle = new ConnectionVisualNoteStyle(colorId, styleId, dashStyleId);

            Point originPos = GetItemCenter(origin);
            Point targetPos = GetItemCenter(target);

            Point shortenedOriginPos = Intersect(origin, originPos, targetPos);
            Point shortenedTargetPos = Intersect(target, originPos, targetPos);

            Vector arrowHeadPullBack = new Vector();
            Vector targetArrowHeadPullBack = new Vector();
            // pullback is a vector of arrow-head length along the line. With origin (0,0), target
            // (100,0) and size 10, it is (10,0). A target head makes the stroke end at 90; an
            // origin head sets arrowHeadPullBack to (-10,0), so the stroke starts at 10.
            Vector pullback = shortenedTargetPos - shortenedOriginPos;
            // Normalizing a zero-length vector would give NaN coordinates, so coincident endpoints
            // leave the pullback at zero.
            if (pullback.Length != 0)
            {
                pullback.Normalize();
                pullback *= visualNoteStyle.ArrowHeadSize;
            }
            if (targetIcon != ItemConnection.NoHeadIcon)
                targetArrowHeadPullBack = pullback;
            if (originIcon != ItemConnection.NoHeadIcon)
                arrowHeadPullBack = -pullback;

            // Hulls and centers are in board coordinates, so the page offset is added only after
            // clipping.
            shortenedOriginPos.Offset(offset.X, offset.Y);
            shortenedTargetPos.Offset(offset.X, offset.Y);

            XPen pen = new XPen(XColor.FromArgb(visualNoteStyle.Stroke.Color), visualNoteStyle.StrokeThickness)
            {
                DashPattern = visualNoteStyle.StrokeDashStyle.Dashes.ToArray(),
                DashOffset = visualNoteStyle.StrokeDashStyle.Offset,
                LineCap = XLineCap.Round
            };
            gfx.DrawLine(pen, shortenedOriginPos - arrowHeadPullBack, shortenedTargetPos - targetArrowHeadPullBack);
            // The head is placed at the fifth argument and points away from the fourth: this call
            // puts the target head at the target, and the next call puts the origin head at the
            // origin. This works because CalculateArrowHeadTransformation takes its two points in
            // the opposite order to this method's parameter names.
            DrawConnectionHead(gfx, targetIcon, visualNoteStyle.ArrowHeadSize, shortenedOriginPos, shortenedTargetPos, pen.Color);
            DrawConnectionHead(gfx, originIcon, visualNoteStyle.ArrowHeadSize, shortenedTargetPos, shortenedOriginPos, pen.Color);
        }

        protected void RenderMindMapEdges(XGraphics gfx, Vector offset, IEnumerable<ContentItem> items)
        {
            // Each visible mind-map item draws the edge to its own parent, so every edge is drawn
            // once, from its child's side.
            foreach (ContentItem item in from item in items where item.IsVisible && item.IsMindmapItem() select item)
                RenderMindMapEdge(gfx, offset, item);
        }

        private void RenderMindMapEdge(XGraphics gfx, Vector offset, ContentItem childElement)
        {
            // Root nodes have no parent edge.
            if (childElement.Parent == null)
            {
                return;
            }
            // The edge is always drawn left to right. If the parent is left of the child, the
            // roles stay as they are. Otherwise the child item takes the left ("parent") slot and
            // its real parent the right ("child") slot, and the head sizes and icons below are
            // swapped to match.
            ContentItem parent = childElement.Parent.Position.IsLeftOf(childElement.Position) ? childElement.Parent : childElement;
            ContentItem child = Equals(parent, childElement) ? childElement.Parent : childElement;

            Rect parentRect = GetContainerRectFromItem(parent);
            Rect childRect = GetContainerRectFromItem(child);
            double parentBoxWidth = GetMindMapBarWidthFunc(parent);
            double childBoxWidth = GetMindMapBarWidthFunc(child);

            Point originPoint = parentRect.GetCenter();
            Point targetPoint = childRect.GetCenter();
            // The endpoints are moved out by the bar widths, so the edge starts at the outer edge
            // of the left item's right bar and ends at the outer edge of the right item's left
            // bar. The Y coordinates stay at the rect centers.
            originPoint.X = parentRect.Right + parentBoxWidth;
            targetPoint.X = childRect.Left - childBoxWidth;

            originPoint += offset;
            targetPoint += offset;

            var visualNoteStyle = new ConnectionVisualNoteStyle(childElement.ParentEdgeColorID, childElement.ParentEdgeStyleID, childElement.ParentEdgeDashStyleID);
            double arrowHeadSize = visualNoteStyle.ArrowHeadSize;
            // A blank icon gives a head size of 0, so CreateEdgeGeometry receives no room for a
            // head at that end.
            double arrowHeadSizeStart = string.IsNullOrWhiteSpace(childElement.ParentEdgeOriginIcon) ? 0 : arrowHeadSize;
            double arrowHeadSizeTarget = string.IsNullOrWhiteSpace(childElement.ParentEdgeTargetIcon) ? 0 : arrowHeadSize;

            // The icons and sizes are stored relative to the real parent and child, while the
            // geometry runs left to right, so they are swapped when the sides were flipped.
            if (!Equals(child, childElement))
            {
                var temp = arrowHeadSizeStart;
                arrowHeadSizeStart = arrowHeadSizeTarget;
                arrowHeadSizeTarget = temp;
            }

            XPen pen = new XPen(XColor.FromArgb(visualNoteStyle.Stroke.Color), visualNoteStyle.StrokeThickness)
            {
                DashPattern = visualNoteStyle.StrokeDashStyle.Dashes.ToArray(),
                DashOffset = visualNoteStyle.StrokeDashStyle.Offset,
                LineCap = XLineCap.Round
            };
            PathGeometry conn = MindMapEdgeRenderer.CreateEdgeGeometry(originPoint, targetPoint, arrowHeadSizeStart, arrowHeadSizeTarget);
            var graphicsPath = new XGraphicsPath();
            PathGeometry2XGraphicsPath(graphicsPath, conn);
            gfx.DrawPath(pen, graphicsPath);

            // These pick the icon for each drawn end with the same flip; a null icon draws no head
            // at that end.
            string targetIcon = Equals(child, childElement) ? childElement.ParentEdgeTargetIcon : childElement.ParentEdgeOriginIcon;
            string originIcon = Equals(child, childElement) ? childElement.ParentEdgeOriginIcon : childElement.ParentEdgeTargetIcon;
            var brush = new XSolidBrush(pen.Color);
            if (targetIcon != null)
                DrawMindmapHead(gfx, targetPoint, new Vector(1, 0), arrowHeadSizeTarget, targetIcon, brush);
            if (originIcon != null)
                DrawMindmapHead(gfx, originPoint, new Vector(-1, 0), arrowHeadSizeStart, originIcon, brush);
        }

        private void DrawMindmapHead(XGraphics gfx, Point headPosition, Vector direction, double headSize, string icon, XSolidBrush xBrush)
        {
            // The head path is in its own unit coordinates; the renderer's transformation
            // positions and sizes it, and the container restores the previous transform
            // afterwards.
            XGraphicsPath xPath = GetArrowHead(icon);
            var transform = MindMapEdgeRenderer.GetArrowHeadTransformation(headPosition, direction, headSize);
            XGraphicsContainer xgc = gfx.BeginContainer();
            gfx.MultiplyTransform(transform);
            gfx.DrawPath(xBrush,xPath);
            gfx.EndContainer(xgc);
        }

        private void DrawConnectionHead(XGraphics gfx, string headIcon, double size, Point headPoint, Point farPoint, XColor fill)
        {
            // The container keeps the head's rotation and scale from leaking into later drawing on
            // the page.
            XGraphicsPath xPath = GetArrowHead(headIcon);
            var transform = CalculateArrowHeadTransformation(headPoint, farPoint, size);
            XGraphicsContainer xgc = gfx.BeginContainer();
            gfx.MultiplyTransform(transform);
            var xBrush = new XSolidBrush(fill);
            gfx.DrawPath(xBrush, xPath);
            gfx.EndContainer(xgc);
        }

        private void RenderGroupContent(PdfDocument pdf, XGraphics gfx, int pageNumber, Vector offset, ItemStack stack)
        {
            // Connections between members are drawn first so the member notes cover the line ends.
            RenderConnections(gfx, offset, stack);
            foreach (ContentItem item in stack.Stack)
            {
                RenderContentItem(pdf, gfx, pageNumber, item, offset);
            }
        }

        private void RenderOriginLink(XGraphics gfx, ContentSourceItem sourceItem, Vector offset)
        {
            // Items without a source get no web link.
            if (string.IsNullOrEmpty(sourceItem.Source))
            {
                return;
            }
            // PDF annotation rectangles measure Y from the page bottom while XGraphics measures
            // from the top, so Y is flipped. On an 800-high page, bounds at Y 100 with height 50
            // become Y 650.
            var bounds = GetItemBounds(sourceItem, offset).ToXRect();
            bounds.Y = gfx.PdfPage.Height - bounds.Y - bounds.Height;
            gfx.PdfPage.AddWebLink(new PdfRectangle(bounds), sourceItem.Source);
        }

        private void RenderConnections(XGraphics gfx, Vector offset, ItemStack stack)
        {
            // Scans every connection in the data model and keeps only those with both ends inside
            // the stack. Unlike the page-level overload, it does not skip inactive connections or
            // redirect ends to collapsed stacks.
            foreach (ItemConnection itemConnection in ViewModel.DataModel.Connections)
            {
                ContentItem origin = ViewModel.GetContentItemByGUID(itemConnection.OriginGUID);
                ContentItem target = ViewModel.GetContentItemByGUID(itemConnection.TargetGUID);
                //Render only connections within the stack
                if (!stack.Stack.Contains(origin) || !stack.Stack.Contains(target))
                {
                    continue;
                }
                RenderConnection(gfx, itemConnection, origin, target, offset);
            }
        }

        /// <summary>
        /// Always returns a path: it is empty when the icon's geometry cannot be found, and drawing
        /// it then paints nothing.
        /// </summary>
        private XGraphicsPath GetArrowHead(string headIcon)
        {
            XGraphicsPath xPath = new XGraphicsPath();
            var geometry = GetArrowHeadFunc(headIcon);
            if (geometry != null)
            {
                PathGeometry2XGraphicsPath(xPath, geometry);
            }

            return xPath;
        }

        /// <summary>
        /// WPF Matrix calls append, so points are rotated first, then scaled, then moved. Head
        /// geometry pointing along +X is turned to the line direction (angle in degrees, e.g. 90
        /// for a line going straight down on screen), scaled uniformly by the head length, and
        /// placed at headPoint.
        /// </summary>
        private Matrix CalculateArrowHeadTransformation(Point farPoint, Point headPoint, double headlength)
        {
            var connection = headPoint - farPoint;
            var angle = Vector.AngleBetween(new Vector(1, 0), connection);
            var translateOffset = headlength;
            var transform = new Matrix();
            transform.Rotate(angle);
            transform.Scale(translateOffset, translateOffset);
            transform.Translate(headPoint.X, headPoint.Y);
            return transform;
        }

        /// <summary>
        /// Draws an open group's hull: member rects and shape hulls, shifted by the page offset and
        /// rounded outward by 20. A circular gap is left where the pin sits, and the pin is then
        /// filled into it.
        /// </summary>
        private void RenderGroupOutline(XGraphics gfx, ItemStack stack, Vector offset)
        {
            var hull = new PolygonRegion();
            foreach (var point in GetConvexHullOfItemStack(stack).Points)
            {
                hull.AddPoint(new Point(point.X + offset.X, point.Y + offset.Y));
            }
            hull.RoundOffset(GroupHullOffset);

            var fillColor = (SolidColorBrush)new VisualGroupStyle(stack.ColorID).Fill;
            // Fill alpha is the color's ScA times the brush Opacity: ScA 1 with opacity 0.5 gives
            // (int)127.5 = 127.
            var fill = new XSolidBrush(XColor.FromArgb((int)(fillColor.Color.ScA * fillColor.Opacity * 255), fillColor.Color.R, fillColor.Color.G, fillColor.Color.B));
            var outlineColor = (SolidColorBrush)new VisualGroupStyle(stack.ColorID).Outline;
            var outline = new XPen(XColor.FromArgb(outlineColor.Color),GroupOutlineSize);
            var pinColor = new XSolidBrush(XColor.FromArgb(outlineColor.Color));
            var pinPosition = CalculatePinPosition(hull);
            var rect = new XRect(pinPosition.X - 8, pinPosition.Y - 8, 16, 16);
            var hullPoints = hull.Points.ToArray();
            // The clip set in ConfigureOutLineClip must be undone before the pin is drawn, so the
            // polygon is drawn inside a container that the finally block always ends.
            XGraphicsContainer gfxState = gfx.BeginContainer();
            try
            {
                ConfigureOutLineClip(rect);
                gfx.DrawPolygon(outline, fill, hullPoints, XFillMode.Alternate);
            }
            finally
            {
                gfx.EndContainer(gfxState);
            }
            FillPinBackground(pinColor, rect);
            return;
            void ConfigureOutLineClip(XRect clipRect)
            {
                // With the Alternate fill mode, the area where the pin circle overlaps the offset
                // hull is outside the clip. The fill and outline therefore leave a round hole in
                // which FillPinBackground then draws the pin.
                var path = new XGraphicsPath {FillMode = XFillMode.Alternate};
                var offsetHull = new PolygonRegion(hullPoints);
                offsetHull.Offset(GroupOutlineSize);
                path.AddPolygon(offsetHull.Points.ToArray());
                path.AddEllipse(clipRect);
                gfx.IntersectClip(path);
            }

            void FillPinBackground(XBrush pinFill, XRect pinRect)
            {
                var state = gfx.BeginContainer();
                // The 16-unit pin rect shrinks to a 12-unit disc. If GetAllConnectionsFrom returns
                // any connection for the stack, a 2-wide red ring is drawn on a 14-unit circle
                // around it.
                pinRect.Inflate(-2, -2);
                gfx.DrawEllipse(pinFill, pinRect);
                if (HasConnection(stack))
                {
                    pinRect.Inflate(1, 1);
                    gfx.DrawEllipse(new XPen(XColor.FromKnownColor(XKnownColor.Red), 2), pinRect);
                }

                gfx.EndContainer(state);
            }
        }

        /// <summary>
        /// Casts a ray straight up from the hull center, as long as the hull's bounds are tall, and
        /// returns where it first crosses a hull edge; the last edge wraps back to the first point.
        /// If no edge crosses, (0,0) is returned.
        /// </summary>
        private Point CalculatePinPosition(PolygonRegion hull)
        {
            Vector dir = new Vector(0, -1) * hull.ConvexHull.Bounds.Height;
            List<Point> points = hull.Points.ToList();
            for (var index = 0; index < points.Count; index++)
            {
                var currentPoint = points[index];
                var nextPoint = points[0];
                if (index + 1 < points.Count)
                {
                    nextPoint = points[index + 1];
                }
                if (InkUtilities.DetectIntersection(currentPoint, nextPoint, hull.Center, hull.Center + dir))
                {
                    Point point = InkUtilities.LocateIntersection(currentPoint, nextPoint, hull.Center, hull.Center + dir);
                    return new Point(point.X, point.Y);
                }
            }
            return new Point();
        }

        /// <summary>
        /// Appends a page showing the stack expanded. It works on clones, so moving and scaling the
        /// members never changes the board. The whole page links back to the page number passed in.
        /// </summary>
        private void RenderGroupInNewPage(PdfDocument pdf, ItemStack stack, int linkToRoot)
        {
            var page = pdf.AddPage();
            using (var gfx = XGraphics.FromPdfPage(page))
            {
                Tuple<ItemStack, List<ConnectionInfo>> duplicate = DuplicateStack(stack);
                stack = duplicate.Item1;
                IList<ConnectionInfo> additionalConnections = null;
                // A collapsed copy gets visible members and the connections rebuilt between the
                // clones. Its members are also scaled around the stack center so they match the
                // peek scale.
                if (stack.Collapsed)
                {
                    stack.Stack.ForEach(item => item.IsVisible = true);
                    additionalConnections = duplicate.Item2;

                    //Setting correct scale and position for collapsed elements
                    Point originalCenter = GetItemCenter(stack);
                    // Without PeekScale the factor is 1; when set, its Guid must match a child, or
                    // First throws. The factor maps the peek item's current scale to its peek scale:
                    // peek 2.0 over item scale 0.5 gives 4, and every child is scaled by 4.
                    double scaleFactor = stack.PeekScale == null ? 1 : stack.PeekScale.Item2 /
                                         stack.Stack.First(item => item.GUID.Equals(stack.PeekScale.Item1)).ScaleFactor;
                    // Each member keeps its size relative to the group. With the stack center at
                    // (100,100) and a factor of 2, a member centered at (110,100) maps to
                    // (120,100), so its Position moves by (10,0) and its ScaleFactor doubles.
                    foreach (ContentItem contentItem in stack.Stack)
                    {
                        Matrix scaler = new Matrix();
                        scaler.ScaleAt(scaleFactor, scaleFactor, originalCenter.X, originalCenter.Y);
                        double scaleBack = contentItem.ScaleFactor * scaleFactor;

                        Point oldCenter = contentItem.Bounds.TopLeft +
                                          new Vector(contentItem.Bounds.Width / 2, contentItem.Bounds.Height / 2);
                        Vector diff = scaler.Transform(oldCenter) - oldCenter;
                        Point finalPos = contentItem.Position + diff;
                        contentItem.Position = finalPos;
                        contentItem.ScaleFactor = scaleBack;
                    }
                }
                
                //Making everything start from (0;0) 
                Point origin = GetItemCenter(stack);
                Vector offset = new Vector(-origin.X, -origin.Y);
                foreach (ContentItem item in stack.Stack)
                {
                    item.Position += offset;
                }

                //Resize page
                Rect bounds = stack.ChildrenBounds;
                // The page is sized to the members' bounds plus padding. renderOffset then moves
                // the bounds' top-left corner to (50,50), leaving 50 units on each side.
                page.Height = new XUnit(bounds.Height + GroupPagePadding);
                page.Width = new XUnit(bounds.Width + GroupPagePadding);

                Vector renderOffset = new Vector(-bounds.X + 50, -bounds.Y + 50);
                // Drawing order matters: hull first, then connections under the notes, then the
                // members. Forcing the stack open makes it draw its members instead of another
                // badge.
                RenderGroupOutline(gfx, stack, renderOffset);
                RenderConnections(gfx, renderOffset, stack);
                if (additionalConnections != null)
                {
                    RenderAdditionalConnections(gfx, renderOffset, additionalConnections);
                }
                RenderContentItem(pdf, gfx, pdf.PageCount - 1, stack, renderOffset, true);
                // The link rectangle covers the whole page, so it needs no Y flip.
                var backLink = new XRect(0, 0, page.Width, page.Height);

                gfx.PdfPage.AddDocumentLink(new PdfRectangle(backLink), linkToRoot);
            }
        }

        private void RenderAdditionalConnections(XGraphics gfx, Vector offset, IList<ConnectionInfo> additionalConnections)
        {
            foreach (ConnectionInfo connection in additionalConnections)
            {
                RenderConnection(gfx, connection.ColorID, connection.StyleID, connection.DashStyleID, connection.TargetIcon, connection.OriginIcon, connection.Origin, connection.Target, offset);
            }
        }

        /// <summary>
        /// Clones the stack as an empty container with a fresh GUID, then clones each member into
        /// it. PeekScale is re-pointed at the clone's GUID so the lookup in RenderGroupInNewPage
        /// finds the copy. The dictionary maps each original to its copy for rebuilding
        /// connections.
        /// </summary>
        private Tuple<ItemStack, List<ConnectionInfo>> DuplicateStack(ItemStack stack)
        {
            Dictionary<ContentItem,ContentItem> originalCopyDictionary = new Dictionary<ContentItem, ContentItem>();
            ItemStack copiedStack = stack.CloneAsEmptyStack();
            copiedStack.UpdateGUID();
            foreach (ContentItem contentItem in stack.Stack)
            {
                ContentItem copiedItem = (ContentItem)contentItem.Clone();
                copiedStack.Stack.Add(copiedItem);
                originalCopyDictionary.Add(contentItem, copiedItem);
                if (stack.PeekScale != null)
                {
                    if (contentItem.GUID.Equals(stack.PeekScale.Item1))
                    {
                        copiedStack.PeekScale = new Tuple<Guid, double>(copiedItem.GUID, stack.PeekScale.Item2);
                    }
                }
            }

            List<ConnectionInfo> additionalConnections = DuplicateRelatedConnections(originalCopyDictionary);

            return new Tuple<ItemStack, List<ConnectionInfo>>(copiedStack, additionalConnections); ;
        }

        /// <summary>
        /// For each data-model connection, looks up both ends among the originals and keeps the
        /// connection only when both map to copies. Because of the else-if, one item never matches
        /// both ends in the same pass, so a connection from an item to itself is dropped.
        /// </summary>
        private List<ConnectionInfo> DuplicateRelatedConnections(Dictionary<ContentItem, ContentItem> originalCopyDictionary)
        {
            List<ConnectionInfo> additionalConnections = new List<ConnectionInfo>();
            foreach (ItemConnection originalItemConnection in ViewModel.DataModel.Connections)
            {
                ContentItem origin = null;
                ContentItem target = null;
                foreach (var keyValuePair in originalCopyDictionary)
                {
                    ContentItem ogContentItem = keyValuePair.Key;
                    ContentItem copiedContentItem = keyValuePair.Value;

                    if (originalItemConnection.OriginGUID.Equals(ogContentItem.GUID))
                    {
                        origin = copiedContentItem;
                    }
                    else if (originalItemConnection.TargetGUID.Equals(ogContentItem.GUID))
                    {
                        target = copiedContentItem;
                    }
                }

                if (origin != null && target != null)
                {
                    additionalConnections.Add(new ConnectionInfo(origin, target, originalItemConnection.ColorID,
                        originalItemConnection.StyleID, originalItemConnection.DashStyleID,
                        originalItemConnection.TargetIcon, originalItemConnection.OriginIcon));
                }
            }
            return additionalConnections;
        }

        /// <summary>
        /// Carries a connection's style and icons together with direct references to the cloned
        /// endpoints, so RenderConnection can draw it without a GUID lookup.
        /// </summary>
        private class ConnectionInfo
        {
            public int ColorID { get; set; }
            public int StyleID { get; set; }
            public int DashStyleID { get; set; }
            public string TargetIcon { get; set; }
            public string OriginIcon { get; set; }
            public ContentItem Origin { get; set; }
            public ContentItem Target { get; set; }

            public ConnectionInfo(ContentItem origin, ContentItem target, int colorId, int styleId, int dashStyleId, string targetIcon, string originIcon)
            {
                ColorID = colorId;
                StyleID = styleId;
                DashStyleID = dashStyleId;
                TargetIcon = targetIcon;
                OriginIcon = originIcon;
                Origin = origin;
                Target = target;
            }
        }

        /// <summary>
        /// Draws a collapsed group as a badge on the current page. The badge is the small square
        /// hull from GetConvexHullOfItemStack, rounded outward by 3, filled with the group color,
        /// with a package icon, the member count in white, an outline and a pin. Clicking it opens
        /// the page number passed in as linkTo.
        /// </summary>
        private void RenderStackedGroup(XGraphics gfx, int pageNumber, ItemStack stack, int linkTo, Vector offset)
        {
            IconSet icon = IconSet.Package;
            var test = new Icons();
            test.Icon = icon;
            // The Icons control is measured at 64 before its Text is read; that Text becomes the
            // glyph RenderIcon draws.
            test.FontSize = 64.0;
            test.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));

            var hull = GetConvexHullOfItemStack(stack);
            hull.RoundOffset(StackedGroupHullOffset);
            
            List<Point> hullPoints = new List<Point>(hull.Points.Count);
            foreach (Point point in hull.Points)
            {
                point.Offset(offset.X, offset.Y);
                hullPoints.Add(point);
            }

            hull = new PolygonRegion(hullPoints);

            //Recalculate for final position
            Point pinPosition = CalculatePinPosition(hull);

            var rect = new XRect(pinPosition.X - 8, pinPosition.Y - 8, 16, 16);
            var fillColor = (SolidColorBrush)new VisualGroupStyle(stack.ColorID).Fill;
            var fill = new XSolidBrush(XColor.FromArgb((int)(fillColor.Color.ScA * fillColor.Opacity * 255), fillColor.Color.R, fillColor.Color.G, fillColor.Color.B));
            var outlineColor = (SolidColorBrush)new VisualGroupStyle(stack.ColorID).Outline;
            var outline = new XPen(XColor.FromArgb(outlineColor.Color),GroupOutlineSize);
            var iconColor = new XSolidBrush(XColor.FromArgb(outlineColor.Color));
            var gfxState = gfx.BeginContainer();
            try
            {
                // The same even-odd clip as in RenderGroupOutline cuts the pin circle out of the
                // fill, icon, count and outline; FillPinBackground fills it after the container
                // ends.
                ConfigureOutlineClip(rect);
                gfx.DrawPolygon(fill, hullPoints.ToArray(), XFillMode.Alternate);
                var iconRect = hull.Bounds.Shrink(new Thickness(StackedGroupHullOffset));
                iconRect.Transform(new TranslateTransform(1, 0).Value);
                RenderIcon(test.Text, iconColor, gfx, iconRect, 64.0);

                // "Segoe UI" contains no '#', so the split leaves the whole name as the XFont
                // family. FormattedText is used only to measure the count so it can be centered on
                // the hull center.
                var fontString = "Segoe UI";
                FontFamily fontFamily = CustomFonts.ParseFontFamily(fontString, "Segoe UI");
                if (fontFamily != null && fontFamily.SupportsAllCharacters(stack.Stack.Count.ToString()))
                {
                    var tf = new XTextFormatter(gfx);
                    string priFontName = fontString.Split('#').Last();
                    var fontOptions = new XPdfFontOptions(PdfFontEncoding.Unicode, PdfFontEmbedding.Always);
                    var xFont = new XFont(priFontName, 16, XFontStyle.Regular, fontOptions);
                    var formattedText = new FormattedText(stack.Stack.Count.ToString(), CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface(fontFamily.Source), 16, System.Windows.Media.Brushes.White);

                    //Hardcoded offset, Pdfsharp things
                    var textPositioning = new Rect(hull.Center.X - formattedText.Width / 2 + 1, hull.Center.Y - formattedText.Height / 2 + 10, formattedText.Width, formattedText.Height);
                    tf.DrawString(stack.Stack.Count.ToString(), xFont, new XSolidBrush(XColor.FromKnownColor(XKnownColor.White)), textPositioning.ToXRect(), XStringFormats.TopLeft);
                }

                gfx.DrawPolygon(outline, hullPoints.ToArray());
                // Like RenderOriginLink, the link rectangle is flipped to measure Y from the page
                // bottom.
                var backLink = hull.Bounds.ToXRect();
                backLink.Y = gfx.PdfPage.Height - backLink.Y - backLink.Height;

                gfx.PdfPage.AddDocumentLink(new PdfRectangle(backLink), linkTo);
            }
            finally
            {
                gfx.EndContainer(gfxState);
            }
            FillPinBackground(iconColor, rect);

            return;

            void ConfigureOutlineClip(XRect clipRect)
            {
                var path = new XGraphicsPath {FillMode = XFillMode.Alternate};
                var offsetHull = new PolygonRegion(hullPoints);
                offsetHull.Offset(GroupOutlineSize);
                path.AddPolygon(offsetHull.Points.ToArray());
                path.AddEllipse(clipRect);
                gfx.IntersectClip(path);
            }

            void FillPinBackground(XBrush pinFill, XRect pinRect)
            {
                var state = gfx.BeginContainer();
                pinRect.Inflate(-2, -2);
                gfx.DrawEllipse(pinFill, pinRect);
                if (HasConnection(stack))
                {
                    pinRect.Inflate(1, 1);
                    gfx.DrawEllipse(new XPen(XColor.FromKnownColor(XKnownColor.Red), 2), pinRect);
                }

                gfx.EndContainer(state);
            }
        }

        /// <summary>
        /// Draws a glyph from the registered icon font at the top-left of iconRect. It silently
        /// draws nothing when the font family cannot be parsed or lacks one of the characters.
        /// </summary>
        private void RenderIcon(string text, XSolidBrush textBrush, XGraphics gfx, Rect iconRect, double emSize)
        {
            var fontString = "/InputFramework.MultiUserControls;component/Resources/#jalnezo-ui-icons-centered";
            FontFamily fontFamily = CustomFonts.ParseFontFamily(fontString, "Segoe UI");
            if (fontFamily == null || !fontFamily.SupportsAllCharacters(text)) return;

            var tf = new XTextFormatter(gfx);
            // XFont is given the family name after '#', which matches a family registered in the
            // static constructor.
            string priFontName = fontString == null ? "Segoe UI" : fontString.Split('#').Last();
            var fontOptions = new XPdfFontOptions(PdfFontEncoding.Unicode, PdfFontEmbedding.Always);
            var xFont = new XFont(priFontName, emSize, XFontStyle.Regular, fontOptions);
            tf.DrawString(text, xFont, textBrush, iconRect, XStringFormats.TopLeft);
        }

        /// <summary>
        /// The note background is drawn first, without the text transform. The text is then laid
        /// out in a local frame centered on the item's Position; if anything throws, a trace is
        /// written and the item's text is left out while the export continues.
        /// </summary>
        private void RenderTextItem(XGraphics gfx, TextItem textItem, Vector offset)
        {
            RenderNote(gfx, textItem, offset);
            // Matrix calls append in order: center the item at the origin, apply its scale, apply
            // the optional landmark correction, then move to Position and the page offset.
            var transform = new Matrix();
            var size = new Size(textItem.Width, textItem.Height);
            transform.Translate(-size.Width / 2, -size.Height / 2);
            transform.Scale(textItem.ScaleFactor, textItem.ScaleFactor);

            if (textItem.IsLandmarkItem())
            {
                // Landmark text is kept at a fixed size on the page by undoing the page scale and
                // shifting it vertically. With page scale 0.5, the factor is 2; for height 40 and
                // item scale 1, the shift is (40 − 80) / 2 + 6 = −14.
                var scaleFactor = 1 / PageTransform.GetScaleFactor();
                transform.Scale(scaleFactor, scaleFactor);
                var sizeScale = textItem.Height * scaleFactor * textItem.ScaleFactor;
                var delta = new XVector(0, (size.Height * textItem.ScaleFactor - sizeScale) / 2 + 3 * scaleFactor);
                transform.Translate(delta.X, delta.Y);
            }
            transform.Translate(textItem.Position.X, textItem.Position.Y);
            transform.Translate(offset.X, offset.Y);
            XGraphicsContainer outputState = gfx.BeginContainer();
            try
            {
                gfx.MultiplyTransform(transform);

                if (textItem.IsEmoji)
                {
                    // The return still runs the finally block, so the container is ended for
                    // emojis too.
                    RenderEmoji(gfx, textItem.Text, textItem.Width, textItem.Height, 0, 0);
                    return;
                }

                //We don't know any better way, front resides in the content folder of the inputframework
                var fontFamily = CustomFonts.ParseFontFamily(textItem.FontFamily);
                // If the font covers every character, PdfSharp draws real text inside the padding.
                // Otherwise the else branch turns the text into filled outlines, so glyphs missing
                // from the font still appear.
                if (fontFamily != null && fontFamily.SupportsAllCharacters(textItem.Text))
                {
                    var tf = new XTextFormatter(gfx);
                    string priFontName = textItem.FontFamily == null ? "Segoe UI" : textItem.FontFamily.Split('#').Last();
                    var fontOptions = new XPdfFontOptions(PdfFontEncoding.Unicode, PdfFontEmbedding.Always);
                    var xFont = new XFont(priFontName, textItem.FontSize, XFontStyle.Regular, fontOptions);
                    tf.DrawString(textItem.Text, xFont, XBrushes.Black, new XRect(TextItem.Padding.Left, TextItem.Padding.Top,
                        textItem.Width, textItem.Height), XStringFormats.TopLeft);
                }
                else
                {
                    //If the font doesn't support all characters, we just render TextItem as native vector paths.
                    var graphicsPath = new XGraphicsPath();
                    PathGeometry2XGraphicsPath(graphicsPath, GetTextToRenderGeometry(textItem.Text, textItem.FontSize, FontWeights.Regular, fontFamily));
                    gfx.TranslateTransform(TextItem.Padding.Left, TextItem.Padding.Top);
                    gfx.DrawPath(Brushes.Black, graphicsPath);
                }
            }
            catch(Exception e)
            {
                Trace.WriteLine("PDFExporter.RenderText: Could not export text to pdf: Exception message: " + e.Message);
            }
            finally
            {
                gfx.EndContainer(outputState);
            }
        }

        /// <summary>
        /// Flattening turns curves into line segments. Text direction follows the current UI
        /// culture.
        /// </summary>
        private PathGeometry GetTextToRenderGeometry(string textToRender, double fontSize, FontWeight weight, FontFamily fontFamily)
        {
            return new FormattedText(textToRender, CultureInfo.CurrentUICulture, CultureInfo.CurrentUICulture.TextInfo.IsRightToLeft ? FlowDirection.RightToLeft : FlowDirection.LeftToRight, new Typeface(fontFamily, FontStyles.Normal, weight, FontStretches.Normal), fontSize, System.Windows.Media.Brushes.Black).BuildGeometry(new Point(0, 0)).GetFlattenedPathGeometry();
        }

        /// <summary>
        /// Lays out an EmojiElement at the given size and renders it to a bitmap at dpi. At the
        /// default 192, which is twice 96, a 40×40 emoji becomes 80×80 pixels, then is drawn back
        /// into a 40×40 rect at (x, y). Pixel sizes are truncated by the int cast.
        /// </summary>
        private void RenderEmoji(XGraphics gfx, string emoji, double width, double height, double x = 0, double y = 0, double dpi = 192)
        {
            EmojiElement emojiElement = new EmojiElement(emoji)
            {
                Width = width,
                Height = height,
            };

            emojiElement.Measure(new Size(emojiElement.Width, double.PositiveInfinity));
            emojiElement.Arrange(new Rect(emojiElement.DesiredSize));

            var multiplyer = dpi / 96.0;
            int w = (int)(width * multiplyer), h = (int)(height * multiplyer);
            var renderTargetBitmap = new RenderTargetBitmap(w,h,dpi,dpi,PixelFormats.Pbgra32);

            renderTargetBitmap.Render(emojiElement);
            gfx.DrawImage(XImage.FromBitmapSource(renderTargetBitmap), new XRect(x, y, width, height));
        }

        /// <summary>
        /// Draws the note, then the item's image if it has one, then its ink strokes clipped to the
        /// item's hull, all shifted by the page offset.
        /// </summary>
        private void RenderInkItem(XGraphics gfx, InkItem inkItem, Vector offset)
        {
            RenderNote(gfx, inkItem, offset);

            if (!string.IsNullOrEmpty(inkItem.ImageSource))
            {
                var bounds = GetItemBounds(inkItem, offset);
                try
                {
                    PersistenceBase.Cache.CachedFile cachedFile = PersistenceBase.Cache.CachedFile.Create(inkItem.ImageSource);
                    // When the cache has no path or the file is absent, the image is skipped
                    // without any message. A FileNotFoundException from the calls inside instead
                    // prints an error note into the item's bounds.
                    if (cachedFile.CachedFilePath != null && File.Exists(cachedFile.CachedFilePath))
                    {
                        BitmapSource src = null;
                        try
                        {
                            // BitmapFrame handles raster formats. For SVG it throws
                            // NotSupportedException, and the file is converted to a drawing and
                            // rasterized at ScaleFactor × 3 instead.
                            src = BitmapFrame.Create(cachedFile.CachedFileUri);
                        }
                        catch (NotSupportedException) //the svg cannot be loaded as bitmap image, but some library can still read the svg
                        {
                            var drawingImage = VectorAndBitmapImageSourceConverter.SvgToDrawingImage(cachedFile.CachedFilePath);
                            src = drawingImage.Drawing.Rasterize(inkItem.ScaleFactor * SvgRasterizerDpiScale);
                        }
                        // Shapes are recolored to their style's ShapeFill only when that fill is a
                        // SolidColorBrush; any other brush leaves the loaded image unchanged.
                        if (inkItem.IsShape)
                        {
                            var color = (GetNoteVisualStyle(inkItem) .ShapeFill as SolidColorBrush)?.Color ?? new Color();
                            if ((GetNoteVisualStyle(inkItem).ShapeFill as SolidColorBrush)?.Color != null)
                            {
                                src = src.Monochrome(color);
                            }
                        }

                        // bounds.Size is in page units, and GetScaledAndCompressedImage turns it
                        // into the target pixel count.
                        if (ScaleDownImages)
                        {
                            src = GetScaledAndCompressedImage(src, bounds.Size);
                        }

                        using (XImage image = XImage.FromBitmapSource(src))
                        {
                            gfx.DrawImage(image, bounds);
                        }
                    }
                }
                catch (FileNotFoundException)
                {
                    var tf = new XTextFormatter(gfx) {Alignment = XParagraphAlignment.Center};
                    var font = new XFont("Segoe UI", 8);
                    tf.DrawString("ERROR: file not found", font, Brushes.Black, bounds);
                }
            }

            var gfxState = gfx.BeginContainer();
            try
            {
                var path = new XGraphicsPath();
                List<Point> hull = GetHullOfItem(inkItem);
                var translatedHull = new List<Point>();
                foreach (var point in hull)
                {
                    translatedHull.Add(point + offset);
                }
                path.AddPolygon(translatedHull.ToArray());
                path.CloseFigure();

                // The clip limits the strokes to the item's hull, shifted by the same offset as
                // the strokes.
                gfx.IntersectClip(path);
                // The order is: center, the item's own stroke transformation, scale, rotation,
                // then move to Position and the page offset. The image above is placed by bounds
                // only.
                var transform = new Matrix();
                transform.Translate(-inkItem.Width /2, -inkItem.Height/2);
                transform*=inkItem.StrokesTransformation;
                transform.Scale(inkItem.ScaleFactor, inkItem.ScaleFactor);
                transform.Rotate(inkItem.Rotation);
                transform.Translate(inkItem.Position.X, inkItem.Position.Y);
                transform.Translate(offset.X, offset.Y);
                foreach (Stroke stroke in inkItem.StrokeCollection)
                {
                    // Strokes are cloned so transforming them does not alter the item's ink.
                    var cloneStroke = GetTransformedClonedStroke(stroke, transform);

                    var graphicsPath = new XGraphicsPath();
                    StreamGeometry dataGeometryStream = cloneStroke.GetGeometry() as StreamGeometry;
                    if (dataGeometryStream == null)
                    {
                        continue;
                    }
                    // Each stroke's outline is filled in its drawing color rather than stroked, so
                    // varying widths and tips come out as drawn. Strokes whose geometry is not a
                    // StreamGeometry are skipped.
                    PathGeometry outline = dataGeometryStream.GetOutlinedPathGeometry();
                    graphicsPath.FillMode = XFillMode.Winding;
                    PathGeometry2XGraphicsPath(graphicsPath, outline);
                    gfx.DrawPath(new XSolidBrush(XColor.FromArgb(stroke.DrawingAttributes.Color)), graphicsPath);
                }
            }
            finally
            {
                gfx.EndContainer(gfxState);
            }
        }

        /// <summary>
        /// Draws a note's frame: the group border for grouped notes, the background with a hole for
        /// the pin, mind-map side bars or landmark kite shapes, reactions, the pin and the
        /// follow-link icon. Everything is drawn before the item's content, which RenderInkItem and
        /// RenderTextItem draw afterwards.
        /// </summary>
        private void RenderNote(XGraphics gfx, ContentItem item, Vector offset)
        {
            var visualNoteStyle = GetNoteVisualStyle(item);
            // The border color always comes from the group style, while the fill and pin colors
            // come from the overriding style when OverrideGroupStyle is set.
            var borderColor = (SolidColorBrush)visualNoteStyle.ViewerBorder;
            if (item.OverrideGroupStyle) visualNoteStyle = GetNoteVisualStyle(item, item.OverrideGroupStyle);
            var fillColor = (SolidColorBrush)visualNoteStyle.ViewerFill;
            var pinColor = (SolidColorBrush)visualNoteStyle.PinFill;
            var itemRect = GetContainerVisibleNoteRectFromItem(item, offset).ToXRect();

            // itemRect already includes a top margin: 12 when the icon area is visible or the note
            // is grouped, otherwise 6. The 12-unit pin strip starts at the rect's top in the first
            // case. Otherwise it starts 6 above the rect, so half the pin sticks out of the note.
            double topOffset = IsIconAreaVisible(item) || IsGrouped(item) ? itemRect.Top : itemRect.Top - GroupOutlineSize;
            var pinSize = new XSize(IconAreaBorder, IconAreaBorder);
            // The pin is a 12×12 square centered horizontally. outline is the strip from the
            // note's left edge to the pin's bottom-left, where reactions go; fill is the strip
            // from the pin's right edge to the note's right edge, where the link icon goes.
            var pinRect = new XRect(new XPoint(itemRect.Left + (itemRect.Width - pinSize.Width) / 2 , topOffset), pinSize);
            var outline = new XRect(new XPoint(itemRect.X, topOffset), pinRect.BottomLeft);
            var fill = new XRect(new XPoint(pinRect.Right, topOffset),  new XPoint(itemRect.Right, pinRect.Bottom));
            if (item.IsLandmarkItem() && IsIconAreaVisible(item))
            {
                // On landmarks, the reaction strip ends at the pin's left edge and its height is
                // divided by the page scale to match the scaled reaction font.
                outline = new XRect(new XPoint(itemRect.X, itemRect.Top), new XPoint(pinRect.Left, itemRect.Y + IconAreaBorder/PageTransform.GetScaleFactor()));
            }
            
            XSolidBrush fillBrush = new XSolidBrush {Color = XColor.FromArgb(fillColor.Color)};
            XGraphicsContainer gfxState = gfx.BeginContainer();
            try
            {
                // Shapes get no group border or background rectangle, since their image supplies
                // the visible outline.
                if (IsGrouped(item) && !item.IsShape)
                {
                    XSolidBrush outlineBrush = new XSolidBrush {Color = XColor.FromArgb(borderColor.Color)};
                    XRect groupOutlineRect = new XRect(outline.TopLeft, itemRect.BottomRight);
                    RenderNoteOutline(outlineBrush, groupOutlineRect);
                }

                // The clip carves the pin circle out of the background rectangle; it stays active
                // until the container ends.
                if (!item.IsLandmarkItem()) RenderNotePinBackground(pinRect);

                //Amount of text in a text item changes the size of the rect, don't render rect
                if(!item.IsShape)gfx.DrawRectangle(fillBrush, itemRect);

            }
            finally
            {
                gfx.EndContainer(gfxState);
            }

            if (item.IsLandmarkItem() || item.IsMindmapItem())
            {
                gfxState = gfx.BeginContainer();
                try
                {
                    if (item.IsMindmapItem())
                    {
                        var barWidth = GetMindMapBarWidthFunc(item);
                        var additionalBorderColor = new XSolidBrush(XColor.FromArgb(((SolidColorBrush)visualNoteStyle.ViewerBorder).Color));
                        Icons leftIcon = new Icons {Icon = IconSet.MindMap, FontSize = ReactionFontSize};

                        // Each side bar is normally barWidth wide. A side whose child nodes are
                        // collapsed gets the larger bar with a mind-map icon, drawn in black and
                        // offset 2 units from the bar's left and vertical center.
                        var leftSize = item.LeftChildNodesCollapsed ? GetMindMapBarLargeSizeFunc() : barWidth;
                        var additionalBoxInflationLeft = new XRect(itemRect.X - leftSize, itemRect.Y, leftSize, itemRect.Height);
                        gfx.DrawRectangle(additionalBorderColor, additionalBoxInflationLeft);
                        if(item.LeftChildNodesCollapsed) RenderIcon(leftIcon.Text, XBrushes.Black, gfx, new Rect(additionalBoxInflationLeft.Left + MindMapBorderIconOffset, additionalBoxInflationLeft.Top + additionalBoxInflationLeft.Height / 2 - ReactionFontSize / 2 + MindMapBorderIconOffset, ReactionFontSize, ReactionFontSize), ReactionFontSize);

                        var rightSize = item.RightChildNodesCollapsed ? GetMindMapBarLargeSizeFunc() : barWidth;
                        var additionalBoxInflationRight = new XRect(itemRect.Right, itemRect.Y, rightSize, itemRect.Height);
                        gfx.DrawRectangle(additionalBorderColor, additionalBoxInflationRight);
                        if (item.RightChildNodesCollapsed)
                        {
                            RenderIcon(leftIcon.Text, XBrushes.Black, gfx, new Rect(additionalBoxInflationRight.Left + MindMapBorderIconOffset, additionalBoxInflationRight.Top + additionalBoxInflationLeft.Height / 2 - ReactionFontSize / 2 + MindMapBorderIconOffset, ReactionFontSize, ReactionFontSize), ReactionFontSize);
                            var fontString = "/InputFramework.MultiUserControls;component/Resources/#jalnezo-ui-icons-centered";
                            FontFamily fontFamily = CustomFonts.ParseFontFamily(fontString, "Segoe UI");
                            if (fontFamily != null && fontFamily.SupportsAllCharacters(leftIcon.Text))
                            {
                                var tf = new XTextFormatter(gfx);
                                string priFontName = fontString == null ? "Segoe UI" : fontString.Split('#').Last();
                                var fontOptions = new XPdfFontOptions(PdfFontEncoding.Unicode, PdfFontEmbedding.Always);
                                XFont xFont = new XFont(priFontName, ReactionFontSize, XFontStyle.Regular, fontOptions);
                                var black = new XSolidBrush(XColor.FromKnownColor(XKnownColor.Black));
                                tf.DrawString(leftIcon.Text, xFont, black, new XRect(new XPoint(additionalBoxInflationRight.Left + MindMapBorderIconOffset, additionalBoxInflationRight.Top + additionalBoxInflationRight.Height / 2 - ReactionFontSize / 2 + MindMapBorderIconOffset), new XSize(ReactionFontSize, ReactionFontSize)), XStringFormats.TopLeft);
                            }
                        }

                    }

                    if (item.IsLandmarkItem())
                    {
                        //Kite shape of Landmark flags
                        var scale = Math.Min(40, itemRect.Height / 3);
                        var height = itemRect.Height;
                        var additionalSize = 16;
                        var shortEdge = 16;

                        var bookMarkPointsLeft = new[]
                        {
                            new XPoint(itemRect.Left, itemRect.Y),
                            new XPoint(itemRect.Left - (scale), itemRect.Y + height / 2),
                            new XPoint(itemRect.Left, itemRect.Y + height)
                        };
                        gfx.DrawPolygon(fillBrush,bookMarkPointsLeft, XFillMode.Alternate);

                        var bookMarkPointsRight = new[]
                        {
                            new XPoint(itemRect.Right, itemRect.Y),
                            new XPoint(itemRect.Right + (scale), itemRect.Y + height / 2),
                            new XPoint(itemRect.Right, itemRect.Y + height)
                        };

                        gfx.DrawPolygon(fillBrush,bookMarkPointsRight, XFillMode.Alternate);
                        XSolidBrush scalarBrush = new XSolidBrush(XColor.FromArgb(((SolidColorBrush)visualNoteStyle.ViewerBorder).Color));
                        var bookBottomPoints = new[]
                        {
                            new XPoint(itemRect.Left + itemRect.Width / 2 - shortEdge / 2, itemRect.Bottom),
                            new XPoint(itemRect.Left + itemRect.Width / 2, itemRect.Bottom + additionalSize),
                            new XPoint(itemRect.Left + itemRect.Width / 2 + shortEdge / 2, itemRect.Bottom)
                        };
                        gfx.DrawPolygon(scalarBrush,bookBottomPoints, XFillMode.Alternate);
                    }
                }
                finally
                {
                    gfx.EndContainer(gfxState);
                }
            }
            // Reactions go into the strip left of the pin, which RenderReactions also uses as its
            // clip.
            RenderReactions(item.Reactions, outline);

            if (!item.IsLandmarkItem())
            {
                RenderPin(new XSolidBrush(XColor.FromArgb(pinColor.Color)), pinRect);
            }

            if (!string.IsNullOrWhiteSpace((item as ContentSourceItem)?.Source))
            {
                // The link icon is placed with its left edge 10 units in from the right end of the
                // strip right of the pin.
                var linkRect = new Rect(new Point(fill.Right - ReactionFontSize, fill.Top), fill.Size.ToSize());
                RenderIcon(IconFont.ToUnicode(IconSet.FollowLink), XBrushes.Black, gfx, linkRect, ReactionFontSize);
            }

            // With the Alternate fill mode, the note rect plus the pin circle clips out the
            // circle, so the background leaves the pin's area empty.
            void RenderNotePinBackground(XRect rect)
            {
                var path = new XGraphicsPath {FillMode = XFillMode.Alternate};
                path.AddRectangle(itemRect);
                path.AddEllipse(rect);
                gfx.IntersectClip(path);
            }

            void RenderPin(XBrush pinFill, XRect rect)
            {
                XGraphicsContainer state = gfx.BeginContainer();
                // Same pin drawing as for groups: a 12-unit disc in a 16-unit rect, with a red
                // ring when the item has outgoing connections.
                rect.Inflate(-2, -2);
                gfx.DrawEllipse(pinFill, rect);
                if (HasConnection(item))
                {
                    rect.Inflate(1, 1);
                    gfx.DrawEllipse(new XPen(XColor.FromKnownColor(XKnownColor.Red), 2), rect);
                }

                gfx.EndContainer(state);
            }

            // The outer rect grows by 3 and the inner rect shrinks by 0.1, and the even-odd clip
            // keeps only the band between them. The band includes a 0.1 overlap under the note
            // edge, so no gap shows. The rounded rectangle, with radius 8, then paints a 3-unit
            // border.
            void RenderNoteOutline(XBrush brush, XRect outerRect)
            {
                var rect = outerRect;
                outerRect.Inflate(GroupedNoteBorderSize, GroupedNoteBorderSize);
                rect.Inflate(-.1, -.1);
                var path = new XGraphicsPath {FillMode = XFillMode.Alternate};
                path.AddRectangle(outerRect);
                path.AddRectangle(rect);
                XGraphicsContainer state = gfx.BeginContainer();
                gfx.IntersectClip(path);
                gfx.DrawRoundedRectangle(brush, outerRect, new XSize(8, 8));
                gfx.EndContainer(state);
            }

            // Groups equal reactions using ReactionObject's own equality and draws only "Emoji"
            // reactions. Each emoji is a square the height of the strip, followed by its count
            // when it appears more than once. Anything beyond the strip is clipped away.
            void RenderReactions(IList<ReactionObject> reactions, XRect availableRect)
            {
                if (reactions == null || reactions.Count == 0)
                {
                    return;
                }
                var reactionCounter = reactions.GroupBy(r => r).Select(group => new { Reaction = group.Key, Count = group.Count() }).ToList();
                var fontSize = ReactionFontSize;

                var fontOptions = new XPdfFontOptions(PdfFontEncoding.Unicode, PdfFontEmbedding.Always);

                if (item.IsLandmarkItem())
                {
                    fontSize = fontSize * (1 / PageTransform.GetScaleFactor());
                }

                var emojiFont = new XFont("Segoe UI", fontSize, XFontStyle.Regular, fontOptions);
                var icon = new XSolidBrush(XColor.FromKnownColor(XKnownColor.Black));

                double x = availableRect.X;
                var size = availableRect.Height;

                XGraphicsContainer state = gfx.BeginContainer();
                try
                {
                    // Shapes right-align their reactions. The total width of emojis and count
                    // labels is computed first: two emojis in a 12-high strip, one with a count
                    // label 6 wide, take 30, so drawing starts 30 left of the right edge.
                    if (item.IsShape)
                    {
                        //Size of all emojis + size of bracket 
                        double offsetFromLeft = reactionCounter.Where(r => r.Reaction.Type == "Emoji").Aggregate(0d, (width, r) => width += size + ((r.Count > 1) ? gfx.MeasureString(r.Count.ToString(), emojiFont).Width : 0));
                        x = availableRect.Right - offsetFromLeft;
                    }

                    gfx.IntersectClip(availableRect);
                    foreach (var reactionCount in reactionCounter)
                    {
                        if (reactionCount.Reaction.Type == "Emoji")
                        {
                            RenderEmoji(gfx, reactionCount.Reaction.Content, size, size, x, availableRect.Top);
                            x += size;
                            if (reactionCount.Count > 1)
                            {
                                var xTextFormatter = new XTextFormatter(gfx);
                                var textSize = gfx.MeasureString(reactionCount.Count.ToString(), emojiFont);
                                xTextFormatter.DrawString(reactionCount.Count.ToString(), emojiFont, icon, new XRect(x, availableRect.Y + (size - textSize.Height) / 2, textSize.Width, textSize.Height));
                                x += textSize.Width;
                            }
                        }
                    }
                }
                finally
                {
                    gfx.EndContainer(state);
                }
            }
        }

        /// <summary>
        /// Walks each figure's segments and tracks the current point, because XGraphicsPath's add
        /// methods need explicit start points while WPF segments store only their end points.
        /// Segment kinds other than these five are skipped, and the current point is not advanced
        /// past them.
        /// </summary>
        private void PathGeometry2XGraphicsPath(XGraphicsPath path, PathGeometry outline)
        {
            foreach (PathFigure figure in outline.Figures)
            {
                var startPoint = figure.StartPoint;
                path.StartFigure();
                foreach (var segment in figure.Segments)
                {
                    switch (segment)
                    {
                        case LineSegment _:
                            var line = segment as LineSegment;
                            path.AddLine(startPoint, line.Point);
                            startPoint = line.Point;
                            break;
                        case ArcSegment _:
                            var arc = segment as ArcSegment;
                            path.AddArc(startPoint, arc.Point, new XSize(arc.Size.Width, arc.Size.Height), arc.RotationAngle, arc.IsLargeArc, arc.SweepDirection);
                            startPoint = arc.Point;
                            break;
                        case BezierSegment _:
                            var bezier = segment as BezierSegment;
                            path.AddBezier(startPoint, bezier.Point1, bezier.Point2, bezier.Point3);
                            startPoint = bezier.Point3;
                            break;
                        case PolyBezierSegment _:
                            var poly = segment as PolyBezierSegment;
                            // The current point is put in front of the segment's points so
                            // AddBeziers and AddLines receive complete chains.
                            var bezierTempPoints = new Point[poly.Points.Count+1];
                            bezierTempPoints[0] = startPoint;
                            for (int i = 0; i < poly.Points.Count; i++)
                            {
                                bezierTempPoints[i + 1] = poly.Points[i];
                            }
                            path.AddBeziers(bezierTempPoints);    
                            startPoint = poly.Points[poly.Points.Count-1];
                            break;
                        case PolyLineSegment _:
                            var lines = segment as PolyLineSegment;
                            var tempPointArray = new Point[lines.Points.Count+1];
                            tempPointArray[0] = startPoint;
                            for (int i = 0; i < lines.Points.Count; i++)
                            {
                                tempPointArray[i+1] = lines.Points[i];
                            }
                            path.AddLines(tempPointArray);
                            startPoint = lines.Points[lines.Points.Count-1];
                            break;
                    }
                }
                if (figure.IsClosed)
                {
                    path.CloseFigure();
                }
            }
        }

        /// <summary>
        /// Draws the page number in a fixed 100×100 box at (5,5), the page's top-left corner, using
        /// the replaceable font, size and color lookups.
        /// </summary>
        protected void RenderPageNumberToPage(XGraphics gfx, String number)
        {
            var pageNumberFont = new XFont(GetPageNumbersFontNameFunc(), GetPageNumbersFontSizeFunc());
            gfx.DrawString(number, pageNumberFont, new XSolidBrush(XColor.FromArgb(GetPageNumbersColorFunc())), PageNumberBounds, XStringFormats.TopLeft);
        }

        /// <summary>
        /// Target pixels are settingsDPI / 96 × size in page units: at 150 DPI, a 192-wide rect
        /// gives 300 pixels. The image is resized only when the target height is below its pixel
        /// height. Either way it is re-encoded as PNG and decoded fully into memory (OnLoad) before
        /// being returned.
        /// </summary>
        private BitmapFrame GetScaledAndCompressedImage(BitmapSource image, Size size)
        {
            BitmapFrame bitmapFrame = null;
            int targetWidth = (int)(_scaleDownImagesDpi / 96d * size.Width);
            int targetHeight = (int)(_scaleDownImagesDpi / 96d * size.Height);
            if (targetHeight < image.PixelHeight)
            {
                bitmapFrame = FastResize(image, targetWidth, targetHeight);
            }
            else
            {
                bitmapFrame = BitmapFrame.Create(image);
            }
            // convert to bitmap frame, because direct drawing is slow
            var encoder = new PngBitmapEncoder ();
            encoder.Frames.Add(bitmapFrame);
            MemoryStream memoryStream = new MemoryStream();
            encoder.Save(memoryStream);
            memoryStream.Position = 0;
            BitmapDecoder bitmapDecoder = BitmapDecoder.Create(memoryStream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);

            return bitmapDecoder.Frames[0];
        }

        private static BitmapFrame FastResize(BitmapSource source, int width, int height)
        {
            // Each axis gets its own factor, so the result takes the aspect ratio of the target
            // rectangle.
            return BitmapFrame.Create(new TransformedBitmap(source, new ScaleTransform((double) width/source.PixelWidth, (double) height/source.PixelHeight, 0, 0)));
        }

        private Rect GetItemBounds(ContentItem item, Vector offset)
        {
            // Rect is a struct, so shifting the copy leaves item.Bounds unchanged.
            var shiftedContentBounds = item.Bounds;
            shiftedContentBounds.Offset(offset.X, offset.Y);
            return shiftedContentBounds;
        }
  
        private Rect GetContainerVisibleNoteRectFromItem(ContentItem item, Vector? offset = default(Vector?))
        {
            Thickness containerMargin = new Thickness();
            // Collapsed stacks get no margin. Every other item gets a top margin of IconAreaBorder
            // (12) when it shows reactions or a link or is grouped, and GroupOutlineSize (6)
            // otherwise.
            if (!((item as ItemStack)?.Collapsed ?? false))
            {
                containerMargin.Top += IsIconAreaVisible(item) || IsGrouped(item) ? IconAreaBorder : GroupOutlineSize;
            }

            return GetItemBounds(item, offset ?? default(Vector)).Enlarge(containerMargin);
        }

        private Rect GetContainerRectFromItem(ContentItem item, Vector? offset = default(Vector?))
        {
            // Grouped items that are not collapsed stacks also get the 3-unit group border on
            // every side, matching the border drawn by RenderNoteOutline.
            var thickness = IsGrouped(item) && !((item as ItemStack)?.Collapsed ?? false) ? GroupedNoteBorderSize : 0;
            
            var offsetHull = new Thickness(thickness);
            return GetContainerVisibleNoteRectFromItem(item, offset).Enlarge(offsetHull);
        }

        private bool IsIconAreaVisible(ContentItem item) => item.Reactions?.Count > 0 || item is ContentSourceItem sourceItem && !string.IsNullOrWhiteSpace(sourceItem.Source);
  
        private bool IsGrouped(ContentItem item) => ViewModel.IsItemInAStack(item);
      
        /// <summary>
        /// True when GetAllConnectionsFrom returns any connection; this decides whether a pin gets
        /// the red ring.
        /// </summary>
        private bool HasConnection(ContentItem item) => ViewModel.GetAllConnectionsFrom(item).Count > 0;
      
        private Point GetItemCenter(ContentItem item)
        {
            // An ordinary item's Position is its center, as the rendering transforms show by first
            // shifting by half the item's size. A stack uses its hull center.
            if (!(item is ItemStack)) return item.Position;
            var stack = (ItemStack) item;
            var convexHull = GetConvexHullOfItemStack(stack);
            return convexHull.Center;
        }
      
        /// <summary>
        /// Computes the stack's hull in two passes. The first pass finds the center p from member
        /// rects whose tops are lowered by 6, and from shape hulls whose top edge is flattened 6
        /// units down. A collapsed stack then becomes a 64×64 square around p, raised by 3. An open
        /// stack collects its full member rects and shape hulls into the hull.
        /// </summary>
        private PolygonRegion GetConvexHullOfItemStack(ItemStack stack)
        {
            var convexHull = new PolygonRegion();
            // When the stack is collapsed with a PeekScale, the member named by PeekScale must be
            // present, or First throws; otherwise the factor is 0.
            double scaleFactor = stack.Collapsed && stack.PeekScale != null ? stack.PeekScale.Item2 / stack.Stack.First(item => item.GUID.Equals(stack.PeekScale.Item1)).ScaleFactor : 0;
            foreach (ContentItem contentItem in stack.Stack)
            {
                if (!contentItem.IsShape)
                {
                    convexHull.AddPointRange(GetContainerRectFromItem(contentItem).Shrink(new Thickness(0,GroupOutlineSize,0,0)).GetCornerPoints());
                }
                else
                {
                    var hull = GetHullOfItem(contentItem);
                    // Points within 6 units of the shape's top are pushed down to that line: with
                    // a topmost Y of 100, every point with Y ≤ 106 gets Y = 106.
                    var highest = hull.Min(point => point.Y) + GroupOutlineSize;
                    convexHull.AddPointRange(hull.Select(origPoint =>  origPoint.Y > highest ? origPoint : new Point(origPoint.X, highest)));
                }
            }

            var p = convexHull.ConvexHull.Center;
            convexHull.Clear();
            if (stack.Collapsed)
            {
                convexHull = new PolygonRegion(new Rect(new Point(p.X - 32, p.Y - 32 - StackedGroupHullOffset), new Size(64, 64)));
            }
            else
            {
                foreach (ContentItem contentItem in stack.Stack)
                {
                    if (!contentItem.IsShape)
                    {
                        var rect = GetContainerRectFromItem(contentItem);
                        if (scaleFactor != 0)
                        {
                            rect.Transform(new ScaleTransform(scaleFactor, scaleFactor, p.X, p.Y).Value);
                        }

                        convexHull.AddPointRange(rect.GetCornerPoints());
                    }
                    else
                    {
                        var hull = GetHullOfItem(contentItem);
                        if (scaleFactor != 0)
                        {
                            var transform = new ScaleTransform(scaleFactor, scaleFactor, p.X, p.Y).Value;
                            hull = hull.Select(point => transform.Transform(point)).ToList();
                        }
                        convexHull.AddPointRange(hull);
                    }
                }
            }
            return convexHull.ConvexHull;
        }

        /// <summary>
        /// For SVG shapes with no semantic type, the hull of the vector drawing is scaled to the
        /// item size, centered, scaled by ScaleFactor and moved to Position, with no page offset.
        /// Every other item gets the four corners of its visible note rect, widened by the group
        /// border when grouped.
        /// </summary>
        private List<Point> GetHullOfItem(ContentItem item)
        {
            if (item.IsShape && string.IsNullOrWhiteSpace(item.SemanticType) && !string.IsNullOrWhiteSpace(item.ImageSource))
            {
                var file = PersistenceBase.Cache.CachedFile.Create(item.ImageSource).CachedFilePath;
                if(file != null)
                {
                    var source = VectorAndBitmapImageSourceConverter.SvgToDrawingImage(file);
                    if (source != null)
                    {
                        if(source.Drawing is DrawingGroup vectorImage)
                        {
                            // These map the SVG's own coordinate size to the item's: a 50-wide
                            // drawing in a 100-wide item gives hScale 2.
                            var hScale = item.Width / source.Width;
                            var vScale = item.Height / source.Height;
                            var transform = new Matrix();
                            transform.Translate(-item.Width / 2, -item.Height / 2);
                            transform.Scale(item.ScaleFactor, item.ScaleFactor);
                            transform.Translate(item.Position.X, item.Position.Y);
                            return vectorImage.GetHull().Select(p =>{ return transform.Transform(new Point(p.X * hScale, p.Y * vScale)); }).ToList();
                        }
                    }
                }
            }
            
            var offsetHull = new Thickness(IsGrouped(item) && !((item as ItemStack)?.Collapsed ?? false) ? GroupedNoteBorderSize : 0);
            return GetContainerVisibleNoteRectFromItem(item).Enlarge(offsetHull).GetCornerPoints();
        }

        /// <summary>
        /// Returns the first point where the segment p1–p2 crosses an edge of the item's hull.
        /// Stack hulls are rounded out by the same amounts used when drawing them, and mind-map
        /// items are widened left and right by their bar width. The closing edge is tested last; if
        /// nothing crosses, (0,0) is returned.
        /// </summary>
        private Point Intersect(ContentItem item, Point p1, Point p2)
        {
            IList<Point> convexHull = null;
            if (item is ItemStack)
            {
                ItemStack stack = (ItemStack)item;
                var hull = GetConvexHullOfItemStack(stack);
                if (stack.Collapsed)
                {
                    hull.RoundOffset(StackedGroupHullOffset);
                }
                else
                {
                    hull.RoundOffset(GroupHullOffset);
                }
                convexHull = hull.Points;
            }
            else
            {
                convexHull = GetHullOfItem(item);
                if (item.IsMindmapItem())
                {
                    var barWidth = GetMindMapBarWidthFunc(item);
                    convexHull = convexHull.GetBounds().Enlarge(new Thickness(barWidth, 0, barWidth, 0)).GetCornerPoints();
                }
            }

            for (int i = 0; i < convexHull.Count - 1; i++)
            {
                if (InkUtilities.DetectIntersection(convexHull[i], convexHull[i + 1], p1, p2))
                {
                    return InkUtilities.LocateIntersection(convexHull[i], convexHull[i + 1], p1, p2);
                }
            }
            if (InkUtilities.DetectIntersection(convexHull[convexHull.Count - 1], convexHull[0], p1, p2))
            {
                return InkUtilities.LocateIntersection(convexHull[convexHull.Count - 1], convexHull[0], p1, p2);
            }
            return new Point();
        }

        private Stroke GetTransformedClonedStroke(Stroke stroke, Matrix transform)
        {
            // The stroke is cloned so the transform does not change the item's ink; passing true
            // also transforms the stylus tip, so stroke widths scale with the item.
            var transformedClonedStroke = (Stroke)stroke.Clone();
            transformedClonedStroke.Transform(transform, true);
            return transformedClonedStroke;
        }

        private VisualNoteStyle GetNoteVisualStyle(ContentItem item, bool overRideGroupStyle = false)
        {
            // A grouped item takes its look from its stack unless the caller asks to override the
            // group style; RenderNote passes the item's OverrideGroupStyle flag for the fill and
            // pin colors.
            if (ViewModel.IsItemInAStack(item) && !overRideGroupStyle)
            {
                ItemStack itemStack = ViewModel.GetItemStackByChild(item);
                return new VisualNoteStyle(item, itemStack);
            }
            return new VisualNoteStyle(item);
        }

    }
}
