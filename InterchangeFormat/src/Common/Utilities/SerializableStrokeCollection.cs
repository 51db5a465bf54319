using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml.Serialization;

namespace InterchangeFormat.Common.Utilities
{
    /// <summary>
    /// Ink strokes in a form that can be stored: plain points and attributes, no WPF ink types. Strokes
    /// exchanged between boards are scaled to a page REFERENCE_PAGE_WIDTH wide.
    /// </summary>
    [Serializable]
    public class SerializableStrokeCollection
    {
        /// <summary>
        /// The page width exchanged strokes are scaled to; a receiver scales them to its own page width.
        /// </summary>
        public const double REFERENCE_PAGE_WIDTH = 1280;

        /// <summary>
        /// The pen width of a stored stroke without one.
        /// </summary>
        private const double DefaultStrokeWidth = 2;

        public SerializableStrokeCollection()
        {
        }

        /// <summary>
        /// The stored form of WPF strokes (a StrokeCollection, or any sequence of System.Windows.Ink.Stroke):
        /// their points with pressure, colour and width (points already transformed, so Transformation
        /// stays identity). The parameter names no WPF type, so the XML serializer can reflect this class
        /// where WPF is absent (Mono).
        /// </summary>
        public SerializableStrokeCollection(IEnumerable strokes)
        {
            Strokes = strokes.Cast<System.Windows.Ink.Stroke>().Select(stroke => new SerializableStroke
            {
                Points = stroke.StylusPoints.Select(p => new SerializableStrokePoint { X = p.X, Y = p.Y, Pressure = p.PressureFactor }).ToList(),
                Color = stroke.DrawingAttributes.Color.ToString(),
                Width = stroke.DrawingAttributes.Width
            }).ToList();
        }

        public List<SerializableStroke> Strokes { get; set; } = new List<SerializableStroke>();

        /// <summary>
        /// The strokes as WPF ink strokes, each with its Transformation applied; a new collection on
        /// every read.
        /// </summary>
        [XmlIgnore]
        public StrokeCollection StrokeCollection
        {
            get
            {
                var collection = new StrokeCollection();
                foreach (SerializableStroke stroke in Strokes.Where(s => s.Points.Count > 0))
                {
                    var points = new StylusPointCollection(stroke.Points.Select(p => new StylusPoint(p.X, p.Y, p.Pressure)));
                    var attributes = new DrawingAttributes
                    {
                        Color = stroke.Color != null ? (Color)ColorConverter.ConvertFromString(stroke.Color) : Colors.Black,
                        Width = stroke.Width > 0 ? stroke.Width : DefaultStrokeWidth,
                        Height = stroke.Width > 0 ? stroke.Width : DefaultStrokeWidth,
                        FitToCurve = true
                    };
                    var inkStroke = new Stroke(points, attributes);
                    if (!stroke.Transformation.IsIdentity)
                    {
                        inkStroke.Transform(stroke.Transformation, true);
                    }
                    collection.Add(inkStroke);
                }
                return collection;
            }
        }

    }
}
