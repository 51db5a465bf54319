using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows;
using System.Windows.Media;
using FlowInterop;
using InputFramework.MultiUserControls.Ink;

namespace Pinboard.DataModel
{
    /// <summary>
    /// An ink note: strokes (placed in the note by StrokesTransformation) over an optional image
    /// (ImageSource). A note with an image and no strokes is an image note. A note bound to a live
    /// pen page of Paper (LivePageId) shows that page's strokes as they are written.
    /// </summary>
    [DataContract(IsReference = true)]
    public class InkItem : ContentSourceItem
    {
        private ObservableStrokeCollection _strokeCollection;
        private Matrix _strokesTransformation;
        private Guid _livePageId;

        /// <summary>
        /// A note with the given strokes; Source is where they came from, or empty.
        /// </summary>
        public InkItem(ObservableStrokeCollection strokes, string source)
        {
            _strokesTransformation = Matrix.Identity;
            StrokeCollection = strokes ?? new ObservableStrokeCollection();
            Source = source;
        }

        /// <summary>
        /// An image note with the given identity (e.g. the board background).
        /// </summary>
        public InkItem(string imageSource, Guid guid)
            : this(new ObservableStrokeCollection(), null)
        {
            ImageSource = imageSource;
            SetGuid(guid);
        }

        /// <summary>
        /// The ink form of an image note received from a live session: same identity, image, source
        /// and placement.
        /// </summary>
        public InkItem(ImageItem image)
            : this(image.ImageSource, image.GUID)
        {
            Source = image.Source;
            Position = image.Position;
            Width = image.Width;
            Height = image.Height;
            ScaleFactor = image.ScaleFactor;
            Rotation = image.Rotation;
        }

        /// <summary>
        /// Raised when strokes are added or removed, or the stroke collection is replaced.
        /// </summary>
        public event EventHandler StrokesChanged;

        /// <summary>
        /// Space between the note's border and its strokes.
        /// </summary>
        public static Thickness PADDING => new Thickness(10);

        public ObservableStrokeCollection StrokeCollection
        {
            get { return _strokeCollection; }
            set
            {
                if (_strokeCollection != null)
                {
                    _strokeCollection.CollectionChanged -= OnStrokesCollectionChanged;
                }

                var oldValue = _strokeCollection;
                _strokeCollection = value ?? new ObservableStrokeCollection();
                _strokeCollection.CollectionChanged += OnStrokesCollectionChanged;
                OnPropertyChanged(nameof(StrokeCollection), oldValue, _strokeCollection);
                StrokesChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        [DataMember]
        public Matrix StrokesTransformation
        {
            get { return _strokesTransformation; }
            set { SetProperty(ref _strokesTransformation, value); }
        }

        /// <summary>
        /// The Paper page whose strokes the note shows live; Guid.Empty for none.
        /// </summary>
        [DataMember]
        public Guid LivePageId
        {
            get { return _livePageId; }
            set
            {
                if (SetProperty(ref _livePageId, value))
                {
                    OnPropertyChanged(nameof(IsLive));
                }
            }
        }

        public bool IsLive => _livePageId != Guid.Empty;

        /// <summary>
        /// Whether the note is only an image (an image and no strokes).
        /// </summary>
        public bool IsImage => !string.IsNullOrEmpty(ImageSource) && StrokeCollection.Count == 0;

        /// <summary>
        /// The strokes in Ink Serialized Format, as stored with the board.
        /// </summary>
        [DataMember]
        private byte[] ISFStrokes
        {
            get
            {
                using (var stream = new MemoryStream())
                {
                    StrokeCollection.InnerStrokeCollection.Save(stream, true);
                    return stream.ToArray();
                }
            }
            set
            {
                var strokes = new ObservableStrokeCollection();
                if (value != null && value.Length > 0)
                {
                    using (var stream = new MemoryStream(value))
                    {
                        var loaded = new System.Windows.Ink.StrokeCollection(stream);
                        foreach (System.Windows.Ink.Stroke stroke in loaded)
                        {
                            strokes.Add(new Stroke(stroke.StylusPoints, stroke.DrawingAttributes));
                        }
                    }
                }
                StrokeCollection = strokes;
            }
        }

        public override void Update(FlowContentItemDefinition definition, Func<Guid, ContentItem> findItem)
        {
            base.Update(definition, findItem);
            StrokesTransformation = definition.StrokesTransformation != null && definition.StrokesTransformation.Length == 6
                ? new Matrix(definition.StrokesTransformation[0], definition.StrokesTransformation[1], definition.StrokesTransformation[2],
                    definition.StrokesTransformation[3], definition.StrokesTransformation[4], definition.StrokesTransformation[5])
                : Matrix.Identity;
            LivePageId = definition.LivePageId;
            StrokeCollection = FlowContentItemDefinition.ToStrokes(definition.Strokes);
        }

        protected override FlowContentItemDefinition CreateDefinition()
        {
            return new FlowContentItemDefinition { ItemType = FlowContentItemDefinition.InkType };
        }

        protected override void WriteDefinition(FlowContentItemDefinition definition)
        {
            base.WriteDefinition(definition);
            Matrix m = StrokesTransformation;
            definition.StrokesTransformation = new[] { m.M11, m.M12, m.M21, m.M22, m.OffsetX, m.OffsetY };
            definition.LivePageId = LivePageId;
            definition.Strokes = FlowContentItemDefinition.ToStrokeDefinitions(StrokeCollection);
        }

        private void OnStrokesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            StrokesChanged?.Invoke(this, EventArgs.Empty);
        }

        [OnDeserializing]
        private void OnDeserializing(StreamingContext context)
        {
            _strokesTransformation = Matrix.Identity;
            StrokeCollection = new ObservableStrokeCollection();
        }
    }
}
