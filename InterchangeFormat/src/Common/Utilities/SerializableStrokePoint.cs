using System;
using System.Xml.Serialization;

namespace InterchangeFormat.Common.Utilities
{
    /// <summary>
    /// A point of a stroke with the pen pressure (0 to 1).
    /// </summary>
    [Serializable]
    public class SerializableStrokePoint
    {
        [XmlAttribute]
        public double X { get; set; }

        [XmlAttribute]
        public double Y { get; set; }

        [XmlAttribute]
        public float Pressure { get; set; }
    }
}
