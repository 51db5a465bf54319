using System.Windows;

namespace StreamingPageViewer
{
    /// <summary>
    /// Pairs a name with a rectangle stored in EvmetixRegion.
    /// </summary>
    public class InteractivePaperRegion
    {
        public string Name { get; set; }
        public Rect EvmetixRegion { get; set; }

        public InteractivePaperRegion( string name, Rect	rect )
        {
            Name = name;
            EvmetixRegion = rect;
        }

	};
}
