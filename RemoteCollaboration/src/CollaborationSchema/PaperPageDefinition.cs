using System.Collections.Generic;

namespace RemoteCollaboration.CollaborationSchema
{
    /// <summary>
    /// A page written with a digital pen (Paper): its pen page address and number, its look and
    /// its strokes, each stroke an array of points.
    /// </summary>
    public class PaperPageDefinition : ModelDefinition
    {
        public string PageAddress { get; set; }

        /// <summary>
        /// True while the pen can still write on the page.
        /// </summary>
        public bool IsLivePage { get; set; }

        public int PageNumber { get; set; }

        /// <summary>
        /// The device the page was written on.
        /// </summary>
        public string Owner { get; set; }

        public string BackgroundUrl { get; set; }

        /// <summary>
        /// "#AARRGGBB".
        /// </summary>
        public string BackgroundColor { get; set; }

        public int Width { get; set; }

        public int Height { get; set; }

        public int Orientation { get; set; }

        public bool IsHidden { get; set; }

        public List<PointDefinition[]> Strokes { get; set; } = new List<PointDefinition[]>();
    }
}
