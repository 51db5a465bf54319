using System;
using System.Windows.Media;
using System.Xml.Serialization;

namespace InterchangeFormat.Common
{
    /// <summary>
    /// A content element exchanged between the apps: its natural size at the origin, placed by Transformation.
    /// </summary>
    [XmlInclude(typeof(ImageElement))]
    [XmlInclude(typeof(TextElement))]
    public abstract class AbstractElement
    {
        public Guid Guid { get; set; }

        /// <summary>
        /// Placement of the element; identity unless set (Mono's default(Matrix) is not identity).
        /// </summary>
        public Matrix Transformation { get; set; } = Matrix.Identity;

        public double Width { get; set; }

        public double Height { get; set; }
    }
}
