using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using InterchangeFormat.Common;

namespace InterchangeFormat.Sketch
{
    /// <summary>
    /// A Sketch document as stored in a .sketch package: the page grid, the activated pages, the page
    /// background, the strokes and elements of the board and the elements behind it (background content).
    /// Written and read as XML.
    /// </summary>
    public class SketchDocument : SketchContentObject
    {
        private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(SketchDocument));

        public double PageWidth { get; set; }

        public double PageHeight { get; set; }

        public int HorizontalPages { get; set; }

        public int VerticalPages { get; set; }

        /// <summary>
        /// Address of the page background image; null for the standard background.
        /// </summary>
        public string PageBackgroundUrl { get; set; }

        public List<SketchPage> Pages { get; set; } = new List<SketchPage>();

        public List<AbstractElement> BackgroundContent { get; set; } = new List<AbstractElement>();

        public void Save(Stream stream)
        {
            Serializer.Serialize(stream, this);
        }

        /// <summary>
        /// Reads a document written by Save; InvalidOperationException when the stream holds none.
        /// </summary>
        public static SketchDocument Load(Stream stream)
        {
            return (SketchDocument)Serializer.Deserialize(stream);
        }
    }
}
