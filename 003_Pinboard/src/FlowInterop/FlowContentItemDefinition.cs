using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using InputFramework.MultiUserControls.Ink;
using Pinboard.DataModel;
using RemoteCollaboration;
using RemoteCollaboration.CollaborationSchema;

namespace FlowInterop
{
    /// <summary>
    /// A board note as the collaboration server keeps it: the kind of note (ItemType) and all the values
    /// a client needs to show it. ToModel makes the board note of the definition.
    /// </summary>
    public class FlowContentItemDefinition : ModelDefinition
    {
        public const string TextType = "text";
        public const string InkType = "ink";
        public const string ImageType = "image";
        public const string WebNoteType = "webnote";
        public const string CreatorType = "creator";
        public const string StackType = "stack";

        public string ItemType { get; set; }

        public double X { get; set; }

        public double Y { get; set; }

        public double Width { get; set; }

        public double Height { get; set; }

        public double ScaleFactor { get; set; } = 1;

        public double Rotation { get; set; }

        public int ColorId { get; set; }

        public int Importance { get; set; }

        public bool IsShape { get; set; }

        public bool IsVisible { get; set; } = true;

        public string SemanticType { get; set; }

        public string ParentId { get; set; }

        public bool LeftChildNodesCollapsed { get; set; }

        public bool RightChildNodesCollapsed { get; set; }

        public int ParentEdgeStyleId { get; set; } = -1;

        public int ParentEdgeDashStyleId { get; set; } = -1;

        public int ParentEdgeColorId { get; set; } = -1;

        public string ParentEdgeOriginIcon { get; set; }

        public string ParentEdgeTargetIcon { get; set; }

        public bool OverrideGroupStyle { get; set; }

        public string SourceApplication { get; set; }

        public string ImageSource { get; set; }

        public DateTime Time { get; set; }

        public List<ReactionDefinition> Reactions { get; set; } = new List<ReactionDefinition>();

        /// <summary>
        /// Where the note came from (notes with a source).
        /// </summary>
        public string Source { get; set; }

        public string Text { get; set; }

        public string FontFamily { get; set; }

        public double FontSize { get; set; }

        /// <summary>
        /// Ink: the strokes in the note's own space, placed by StrokesTransformation (M11, M12, M21, M22,
        /// OffsetX, OffsetY).
        /// </summary>
        public List<StrokeDefinition> Strokes { get; set; } = new List<StrokeDefinition>();

        public double[] StrokesTransformation { get; set; }

        public Guid LivePageId { get; set; }

        public string Title { get; set; }

        public string Tags { get; set; }

        public string Data { get; set; }

        /// <summary>
        /// A web note showing only its title, or a group packed on top of each other.
        /// </summary>
        public bool Collapsed { get; set; }

        public string TitleItemId { get; set; }

        public string PeekItemId { get; set; }

        public double PeekScale { get; set; }

        /// <summary>
        /// The board note of this definition, with its Guid; parents are looked up by findItem. Null for
        /// a kind of note this client does not know.
        /// </summary>
        public object ToModel(Func<Guid, ContentItem> findItem)
        {
            ContentItem item;
            switch (ItemType)
            {
                case TextType:
                    item = new TextItem(Text ?? "", FontFamily, FontSize, Width, Height, Source, Rotation);
                    break;
                case InkType:
                    item = new InkItem(new ObservableStrokeCollection(), Source);
                    break;
                case ImageType:
                    item = new ImageItem();
                    break;
                case WebNoteType:
                    item = new WebNoteItem();
                    break;
                case CreatorType:
                    item = new CreatorItem(Source);
                    break;
                case StackType:
                    item = new ItemStack();
                    break;
                default:
                    return null;
            }

            item.SetGuid(Id.ToGuidFromSchemaIdString());
            item.Update(this, findItem);
            // The board shows images as ink notes with their image (the viewers know ink, text and web notes).
            return item is ImageItem image ? new InkItem(image) : item;
        }

        /// <summary>
        /// The schema form of strokes: points with pressure, colour "#AARRGGBB" and width.
        /// </summary>
        internal static List<StrokeDefinition> ToStrokeDefinitions(ObservableStrokeCollection strokes)
        {
            return strokes.Select(stroke => new StrokeDefinition
            {
                Points = stroke.StylusPoints.Select(p => new PointDefinition(p.X, p.Y, p.PressureFactor)).ToArray(),
                Color = stroke.DrawingAttributes.Color.ToString(),
                Width = stroke.DrawingAttributes.Width
            }).ToList();
        }

        internal static ObservableStrokeCollection ToStrokes(IEnumerable<StrokeDefinition> definitions)
        {
            var strokes = new ObservableStrokeCollection();
            foreach (StrokeDefinition definition in (definitions ?? Enumerable.Empty<StrokeDefinition>()).Where(d => d.Points != null && d.Points.Length > 0))
            {
                var attributes = new DrawingAttributes
                {
                    Color = definition.Color != null ? (Color)ColorConverter.ConvertFromString(definition.Color) : Colors.Black,
                    Width = definition.Width > 0 ? definition.Width : 2,
                    Height = definition.Width > 0 ? definition.Width : 2
                };
                var points = new StylusPointCollection(definition.Points.Select(p => new StylusPoint(p.X, p.Y, p.F)));
                strokes.Add(new InputFramework.MultiUserControls.Ink.Stroke(points, attributes));
            }
            return strokes;
        }
    }
}
