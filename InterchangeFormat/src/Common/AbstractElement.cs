using System;
using System.Windows.Media;
using System.Xml.Serialization;

namespace InterchangeFormat.Common
{
    /// <summary>
    /// A content element exchanged between the apps: its natural size at the origin, placed by Transformation.
    /// The board attributes (colour, shape, semantic type, parent and mind-map edge style) are those of a
    /// Pinboard note; the other apps leave them at their defaults.
    /// </summary>
    [XmlInclude(typeof(ImageElement))]
    [XmlInclude(typeof(TextElement))]
    [XmlInclude(typeof(InkElement))]
    [XmlInclude(typeof(GroupElement))]
    [Serializable]
    public abstract class AbstractElement
    {
        public Guid Guid { get; set; }

        /// <summary>
        /// Placement of the element; identity unless set (Mono's default(Matrix) is not identity).
        /// </summary>
        public Matrix Transformation { get; set; } = Matrix.Identity;

        public double Width { get; set; }

        public double Height { get; set; }

        /// <summary>
        /// Where the content came from (a web address or a file), or null.
        /// </summary>
        public string Source { get; set; }

        /// <summary>
        /// The note colour of the board's colour scheme.
        /// </summary>
        public int ColorId { get; set; }

        /// <summary>
        /// The note's fill colour, for apps that do not know the colour scheme; stored as ColorString.
        /// </summary>
        [XmlIgnore]
        public Color Color
        {
            get { return (Color)ColorConverter.ConvertFromString(ColorString ?? "#00000000"); }
            set { ColorString = value.ToString(); }
        }

        /// <summary>
        /// The fill colour as "#AARRGGBB"; null when not set.
        /// </summary>
        [XmlElement("Color")]
        public string ColorString { get; set; }

        public bool IsShape { get; set; }

        public bool IsVisible { get; set; } = true;

        /// <summary>
        /// Normal (empty), landmark or mind-map node.
        /// </summary>
        public string SemanticType { get; set; }

        /// <summary>
        /// The Guid of the parent element in the same exchange, or Guid.Empty.
        /// </summary>
        public Guid ParentId { get; set; }

        public int Importance { get; set; }

        public bool LeftChildNodesCollapsed { get; set; }

        public bool RightChildNodesCollapsed { get; set; }

        public int ParentEdgeStyleId { get; set; }

        public int ParentEdgeDashStyleId { get; set; }

        public int ParentEdgeColorId { get; set; }

        public string ParentEdgeOriginIcon { get; set; }

        public string ParentEdgeTargetIcon { get; set; }
    }
}
