using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using InputFramework.MultiUserControls.Ink;
using InterchangeFormat.Common;
using InterchangeFormat.Common.Utilities;
using Paper.DataModel;

namespace Pinboard.DataModel
{
    /// <summary>
    /// Makes board notes from what is pasted or dropped: strokes, images, Paper pages and exchanged
    /// elements. Strokes are exchanged at the reference page width and scaled to DefaultPageWidth.
    /// </summary>
    public class DataModelFactory
    {
        public static DataModelFactory Instance { get; } = new DataModelFactory();

        /// <summary>
        /// The page width of the board the notes are made for.
        /// </summary>
        public double DefaultPageWidth { get; set; } = SerializableStrokeCollection.REFERENCE_PAGE_WIDTH;

        /// <summary>
        /// A note showing a Paper page live: the page's own strokes, its size, bound to the page by its id.
        /// </summary>
        public InkItem CreateInkItem(PageDataModel page)
        {
            return new InkItem(page.Strokes, null)
            {
                LivePageId = page.Id,
                Width = page.Width,
                Height = page.Height
            };
        }

        /// <summary>
        /// A note with the strokes (already placed inside the note, see InkItem.PADDING) at offset, sized to
        /// the strokes with the padding around them. importanceInvariant is passed for pages from Paper;
        /// the note is made the same way either way.
        /// </summary>
        public InkItem CreateInkItem(ObservableStrokeCollection strokes, string source, int colorId, Point offset, bool importanceInvariant)
        {
            Rect bounds = strokes.Count > 0 ? strokes.GetBounds() : new Rect(0, 0, 0, 0);
            return new InkItem(strokes, source)
            {
                Position = offset,
                ColorID = colorId,
                Width = bounds.Right + InkItem.PADDING.Right,
                Height = bounds.Bottom + InkItem.PADDING.Bottom
            };
        }

        /// <summary>
        /// An image note for the image file at imagePath, with the given identity, at its pixel size made
        /// to fit maxWidth × maxHeight.
        /// </summary>
        public InkItem CreateInkItem(string imagePath, string source, Point position, Guid guid, double maxWidth, double maxHeight)
        {
            BitmapFrame frame = BitmapDecoder.Create(new Uri(imagePath), BitmapCreateOptions.IgnoreColorProfile, BitmapCacheOption.OnLoad).Frames[0];
            double scale = Math.Min(1, Math.Min(maxWidth / frame.PixelWidth, maxHeight / frame.PixelHeight));
            return new InkItem(imagePath, guid)
            {
                Source = source,
                Position = position,
                Width = frame.PixelWidth * scale,
                Height = frame.PixelHeight * scale
            };
        }

        /// <summary>
        /// The board note of an exchanged element, with the element's Guid; a group brings its members.
        /// </summary>
        public ContentItem CreateItem(AbstractElement element, string sourceApplication)
        {
            ContentItem item;
            switch (element)
            {
                case InkElement ink:
                    var strokes = new ObservableStrokeCollection(ink.Strokes.StrokeCollection);
                    double factor = DefaultPageWidth / SerializableStrokeCollection.REFERENCE_PAGE_WIDTH;
                    strokes.Transform(new ScaleTransform(factor, factor).Value, true);
                    item = new InkItem(strokes, ink.SourceUri) { ImageSource = ink.Url };
                    break;
                case TextElement text:
                    item = new TextItem(text.Text, text.FontFamily, text.FontSize, element.Width, element.Height, element.Source, 0);
                    break;
                case ImageElement image:
                    item = new InkItem(image.Url, element.Guid) { Source = image.SourceUri };
                    break;
                case GroupElement group:
                    var stack = new ItemStack { Collapsed = group.IsCollapsed };
                    foreach (AbstractElement child in group.Elements)
                    {
                        stack.Stack.Add(CreateItem(child, sourceApplication));
                    }
                    item = stack;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(element), element?.GetType().Name, "Unknown element kind");
            }

            // The placement is scale, then rotation about the origin, then the offset (see the
            // clipboard exporter).
            Matrix m = element.Transformation;
            item.SetGuid(element.Guid);
            item.Position = new Point(m.OffsetX, m.OffsetY);
            item.ScaleFactor = Math.Sqrt(m.M11 * m.M11 + m.M12 * m.M12);
            item.Rotation = Math.Atan2(m.M12, m.M11) * 180 / Math.PI;
            item.Width = element.Width;
            item.Height = element.Height;
            item.ColorID = element.ColorId;
            item.IsShape = element.IsShape;
            item.IsVisible = element.IsVisible;
            item.SemanticType = element.SemanticType ?? SemanticTypes.Normal;
            item.ImportanceLevel = element.Importance;
            item.LeftChildNodesCollapsed = element.LeftChildNodesCollapsed;
            item.RightChildNodesCollapsed = element.RightChildNodesCollapsed;
            item.ParentEdgeStyleID = element.ParentEdgeStyleId;
            item.ParentEdgeDashStyleID = element.ParentEdgeDashStyleId;
            item.ParentEdgeColorID = element.ParentEdgeColorId;
            item.ParentEdgeOriginIcon = element.ParentEdgeOriginIcon;
            item.ParentEdgeTargetIcon = element.ParentEdgeTargetIcon;
            item.SourceApplication = sourceApplication;
            if (item is ContentSourceItem sourceItem && element.Source != null)
            {
                sourceItem.Source = element.Source;
            }
            return item;
        }
    }
}
