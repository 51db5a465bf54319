using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Ink;
using System.Windows.Media;
using InputFramework.MultiUserControls.Ink;
using Newtonsoft.Json.Linq;
using ProtoBuf;
using Stroke = InputFramework.MultiUserControls.Ink.Stroke;

namespace Paper.DataModel
{
    /// <summary>
    /// One page written with a digital pen. The page is named by its pen page address
    /// ("section.owner.note.page") and page number; its strokes are kept in pen units relative to
    /// the page's top left corner and saved as ISF. The protobuf field numbers 1 to 9 are those of
    /// the v1.4 files (the DAO reads those by field name).
    /// </summary>
    [ProtoContract]
    public class PageDataModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Fields of a received remote definition that this model has no property for.
        /// </summary>
        public IDictionary<string, JToken> _extraData;

        [ProtoMember(1)]
        private string _pageAddress;

        [ProtoMember(2)]
        private int _pageNumber;

        [ProtoMember(6)]
        private int _orientation;

        [ProtoMember(7)]
        private int _width;

        [ProtoMember(8)]
        private int _height;

        [ProtoMember(9)]
        private bool _isHidden;

        [ProtoMember(10)]
        private Guid _id = Guid.NewGuid();

        [ProtoMember(11)]
        private Color _backgroundColor = Colors.White;

        [ProtoMember(12)]
        private string _backgroundImageUri;

        [ProtoMember(13)]
        private bool _isFrozen;

        [ProtoMember(14)]
        private string _owner;

        [ProtoMember(15)]
        private Point _center;

        [ProtoMember(16)]
        private string _penSerial;

        [ProtoMember(17)]
        private Color _penColor = Colors.Black;

        [ProtoMember(18)]
        private DateTime _lastModified;

        private ObservableStrokeCollection _strokes = new ObservableStrokeCollection();

        public event PropertyChangedEventHandler PropertyChanged;

        public Guid Id
        {
            get { return _id; }
            set { Set(ref _id, value); }
        }

        public string PageAddress
        {
            get { return _pageAddress; }
            set { Set(ref _pageAddress, value); }
        }

        public int PageNumber
        {
            get { return _pageNumber; }
            set { Set(ref _pageNumber, value); }
        }

        /// <summary>
        /// Rotation in degrees (0, 90, 180, 270 or 360).
        /// </summary>
        public int Orientation
        {
            get { return _orientation; }
            set { Set(ref _orientation, value); }
        }

        public int Width
        {
            get { return _width; }
            set { Set(ref _width, value); }
        }

        public int Height
        {
            get { return _height; }
            set { Set(ref _height, value); }
        }

        public bool IsHidden
        {
            get { return _isHidden; }
            set { Set(ref _isHidden, value); }
        }

        public Color BackgroundColor
        {
            get { return _backgroundColor; }
            set { Set(ref _backgroundColor, value); }
        }

        public string BackgroundImageUri
        {
            get { return _backgroundImageUri; }
            set { Set(ref _backgroundImageUri, value); }
        }

        /// <summary>
        /// True once the page takes no more pen input (it is no live page).
        /// </summary>
        public bool IsFrozen
        {
            get { return _isFrozen; }
            set { Set(ref _isFrozen, value); }
        }

        /// <summary>
        /// The device the page was written on.
        /// </summary>
        public string Owner
        {
            get { return _owner; }
            set { Set(ref _owner, value); }
        }

        /// <summary>
        /// Where the page's centre lies on the overview canvas.
        /// </summary>
        public Point Center
        {
            get { return _center; }
            set { Set(ref _center, value); }
        }

        /// <summary>
        /// The pen that wrote on the page last.
        /// </summary>
        public string PenSerial
        {
            get { return _penSerial; }
            set { Set(ref _penSerial, value); }
        }

        /// <summary>
        /// The ink colour of the pen that wrote on the page last.
        /// </summary>
        public Color PenColor
        {
            get { return _penColor; }
            set { Set(ref _penColor, value); }
        }

        /// <summary>
        /// When a stroke was last finished on the page.
        /// </summary>
        public DateTime LastModified
        {
            get { return _lastModified; }
            set { Set(ref _lastModified, value); }
        }

        public ObservableStrokeCollection Strokes
        {
            get { return _strokes; }
            set { Set(ref _strokes, value); }
        }

        /// <summary>
        /// The strokes in Ink Serialized Format, as saved in documents; null without strokes.
        /// </summary>
        [ProtoMember(4)]
        public byte[] ISFStrokes
        {
            get
            {
                if (_strokes == null || _strokes.Count == 0)
                {
                    return null;
                }

                using (var stream = new MemoryStream())
                {
                    _strokes.InnerStrokeCollection.Save(stream);
                    return stream.ToArray();
                }
            }
            set
            {
                if (value == null)
                {
                    Strokes = new ObservableStrokeCollection();
                    return;
                }

                using (var stream = new MemoryStream(value))
                {
                    Strokes = new ObservableStrokeCollection(new StrokeCollection(stream)
                        .Select(stroke => new Stroke(stroke.StylusPoints, stroke.DrawingAttributes) { Id = Guid.NewGuid() }));
                }
            }
        }

        private void Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return;
            }

            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
