using System.Xml.Serialization;

namespace InterchangeFormat.Sketch
{
    /// <summary>
    /// An activated page of the page grid; (0, 0) is the page at the world origin.
    /// </summary>
    public class SketchPage
    {
        [XmlAttribute]
        public int Row { get; set; }

        [XmlAttribute]
        public int Column { get; set; }
    }
}
