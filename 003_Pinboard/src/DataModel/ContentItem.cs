using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows;
using System.Xml;
using FlowInterop;
using RemoteCollaboration;
using RemoteCollaboration.CollaborationSchema;

namespace Pinboard.DataModel
{
    /// <summary>
    /// A note on the board: where it is (Position is its top-left corner, in board units), its natural
    /// size (Width, Height) scaled by ScaleFactor and turned by Rotation, its colour, importance and role
    /// (SemanticType), its logical parent (the group a landmark titles, the parent node of a mind map),
    /// the style of the mind-map edge to its parent, and the reactions on it. Every property change is
    /// announced with its old and new value.
    /// </summary>
    [DataContract(IsReference = true)]
    public abstract class ContentItem : DataModelBase, IHaveId, ICloneable
    {
        private Guid _guid;
        private Point _position;
        private double _width;
        private double _height;
        private double _scaleFactor;
        private double _rotation;
        private int _colorId;
        private int _importanceLevel;
        private bool _isShape;
        private bool _isVisible;
        private string _semanticType;
        private ContentItem _parent;
        private bool _leftChildNodesCollapsed;
        private bool _rightChildNodesCollapsed;
        private int _parentEdgeStyleId;
        private int _parentEdgeDashStyleId;
        private int _parentEdgeColorId;
        private string _parentEdgeOriginIcon;
        private string _parentEdgeTargetIcon;
        private bool _overrideGroupStyle;
        private string _sourceApplication;
        private DateTime _time;
        private bool _editMode;
        private string _imageSource;
        private ObservableCollection<ReactionObject> _reactions;

        protected ContentItem()
        {
            _guid = Guid.NewGuid();
            _scaleFactor = 1;
            _isVisible = true;
            _semanticType = SemanticTypes.Normal;
            _parentEdgeStyleId = -1;
            _parentEdgeDashStyleId = -1;
            _parentEdgeColorId = -1;
            _time = DateTime.Now;
            Reactions = new ObservableCollection<ReactionObject>();
        }

        /// <summary>
        /// Raised when an edit of the note ends (the editor closes), with its position and size before the edit.
        /// </summary>
        public event EventHandler<EditFinishedEventArgs> EditFinished;

        /// <summary>
        /// Raised when a reaction is added to or removed from the note; the sender is the note.
        /// </summary>
        public event NotifyCollectionChangedEventHandler ReactionsCollectionChanged;

        [DataMember]
        public Guid GUID
        {
            get { return _guid; }
            private set { _guid = value; }
        }

        [DataMember]
        public Point Position
        {
            get { return _position; }
            set { SetProperty(ref _position, value); }
        }

        [DataMember]
        public double Width
        {
            get { return _width; }
            set { SetProperty(ref _width, value); }
        }

        [DataMember]
        public double Height
        {
            get { return _height; }
            set { SetProperty(ref _height, value); }
        }

        [DataMember]
        public double ScaleFactor
        {
            get { return _scaleFactor; }
            set { SetProperty(ref _scaleFactor, value); }
        }

        /// <summary>
        /// Turn in degrees, about the note's centre.
        /// </summary>
        [DataMember]
        public double Rotation
        {
            get { return _rotation; }
            set { SetProperty(ref _rotation, value); }
        }

        [DataMember]
        public int ColorID
        {
            get { return _colorId; }
            set { SetProperty(ref _colorId, value); }
        }

        [DataMember]
        public int ImportanceLevel
        {
            get { return _importanceLevel; }
            set { SetProperty(ref _importanceLevel, value); }
        }

        [DataMember]
        public bool IsShape
        {
            get { return _isShape; }
            set { SetProperty(ref _isShape, value); }
        }

        [DataMember]
        public bool IsVisible
        {
            get { return _isVisible; }
            set { SetProperty(ref _isVisible, value); }
        }

        [DataMember]
        public string SemanticType
        {
            get { return _semanticType; }
            set { SetProperty(ref _semanticType, value); }
        }

        /// <summary>
        /// The logical parent: the group a landmark titles, or the parent node of a mind-map node.
        /// </summary>
        [DataMember]
        public ContentItem Parent
        {
            get { return _parent; }
            set { SetProperty(ref _parent, value); }
        }

        [DataMember]
        public bool LeftChildNodesCollapsed
        {
            get { return _leftChildNodesCollapsed; }
            set { SetProperty(ref _leftChildNodesCollapsed, value); }
        }

        [DataMember]
        public bool RightChildNodesCollapsed
        {
            get { return _rightChildNodesCollapsed; }
            set { SetProperty(ref _rightChildNodesCollapsed, value); }
        }

        /// <summary>
        /// Line strength of the mind-map edge to the parent; -1 for the default.
        /// </summary>
        [DataMember]
        public int ParentEdgeStyleID
        {
            get { return _parentEdgeStyleId; }
            set { SetProperty(ref _parentEdgeStyleId, value); }
        }

        [DataMember]
        public int ParentEdgeDashStyleID
        {
            get { return _parentEdgeDashStyleId; }
            set { SetProperty(ref _parentEdgeDashStyleId, value); }
        }

        [DataMember]
        public int ParentEdgeColorID
        {
            get { return _parentEdgeColorId; }
            set { SetProperty(ref _parentEdgeColorId, value); }
        }

        /// <summary>
        /// Name of the arrowhead at the parent's end of the edge; null for none.
        /// </summary>
        [DataMember]
        public string ParentEdgeOriginIcon
        {
            get { return _parentEdgeOriginIcon; }
            set { SetProperty(ref _parentEdgeOriginIcon, value); }
        }

        [DataMember]
        public string ParentEdgeTargetIcon
        {
            get { return _parentEdgeTargetIcon; }
            set { SetProperty(ref _parentEdgeTargetIcon, value); }
        }

        /// <summary>
        /// Whether the note keeps its own colour inside a group instead of the group's.
        /// </summary>
        [DataMember]
        public bool OverrideGroupStyle
        {
            get { return _overrideGroupStyle; }
            set { SetProperty(ref _overrideGroupStyle, value); }
        }

        /// <summary>
        /// The app the note was pasted or dropped from ("sketch", "paper", ...); empty for notes made on the board.
        /// </summary>
        [DataMember]
        public string SourceApplication
        {
            get { return _sourceApplication; }
            set { SetProperty(ref _sourceApplication, value); }
        }

        [DataMember]
        public DateTime Time
        {
            get { return _time; }
            set { SetProperty(ref _time, value); }
        }

        /// <summary>
        /// Whether the note is open in the editor.
        /// </summary>
        public bool EditMode
        {
            get { return _editMode; }
            set { SetProperty(ref _editMode, value); }
        }

        /// <summary>
        /// The image behind the note: a local path or an address; null for none.
        /// </summary>
        [DataMember]
        public string ImageSource
        {
            get { return _imageSource; }
            set { SetProperty(ref _imageSource, value); }
        }

        [DataMember]
        public ObservableCollection<ReactionObject> Reactions
        {
            get { return _reactions; }
            set
            {
                if (_reactions != null)
                {
                    _reactions.CollectionChanged -= OnReactionsCollectionChanged;
                }

                var oldValue = _reactions;
                _reactions = value ?? new ObservableCollection<ReactionObject>();
                _reactions.CollectionChanged += OnReactionsCollectionChanged;
                OnPropertyChanged(nameof(Reactions), oldValue, _reactions);
            }
        }

        /// <summary>
        /// The area the note takes on the board: its natural size scaled, from Position.
        /// </summary>
        public virtual Rect Bounds => new Rect(Position, new Size(Math.Max(0, Width * ScaleFactor), Math.Max(0, Height * ScaleFactor)));

        /// <summary>
        /// The note at its natural size, from Position.
        /// </summary>
        public Rect ItemBounds => new Rect(Position, new Size(Math.Max(0, Width), Math.Max(0, Height)));

        /// <summary>
        /// Gives the note a known identity (a note received from a live session, the board background).
        /// </summary>
        internal void SetGuid(Guid guid)
        {
            GUID = guid;
        }

        /// <summary>
        /// A new identity, for a copy of a note.
        /// </summary>
        public virtual void UpdateGUID()
        {
            GUID = Guid.NewGuid();
        }

        public bool IsLandmarkItem()
        {
            return SemanticTypes.IsLandmarkItem(this);
        }

        public bool IsMindmapItem()
        {
            return SemanticTypes.IsMindmapItem(this);
        }

        /// <summary>
        /// Depth of a mind-map node: the number of mind-map nodes above it (0 for a root).
        /// </summary>
        public int GetTreeDepth()
        {
            int depth = 0;
            for (ContentItem parent = Parent; parent != null && parent.IsMindmapItem() && parent != this; parent = parent.Parent)
            {
                depth++;
            }
            return depth;
        }

        public void RaiseEditFinished(Point oldPosition, Size oldSize)
        {
            EditFinished?.Invoke(this, new EditFinishedEventArgs(this, oldPosition, oldSize));
        }

        /// <summary>
        /// A copy with the same identity and values, sharing the parent; give it its own identity with
        /// UpdateGUID when it is to live beside the original.
        /// </summary>
        public virtual object Clone()
        {
            var serializer = new DataContractSerializer(typeof(ContentItem), Session.GetKnownTypes());
            using (var stream = new MemoryStream())
            {
                serializer.WriteObject(stream, this);
                stream.Position = 0;
                var reader = XmlDictionaryReader.CreateTextReader(stream, new XmlDictionaryReaderQuotas { MaxStringContentLength = int.MaxValue });
                var clone = (ContentItem)serializer.ReadObject(reader, true);
                clone._parent = _parent;
                return clone;
            }
        }

        /// <summary>
        /// A copy as Clone() makes it; with newGuid it gets its own identity.
        /// </summary>
        public ContentItem Clone(bool newGuid)
        {
            var clone = (ContentItem)Clone();
            if (newGuid)
            {
                clone.UpdateGUID();
            }
            return clone;
        }

        public override ModelDefinition ToDefinition()
        {
            FlowContentItemDefinition definition = CreateDefinition();
            WriteDefinition(definition);
            return definition;
        }

        /// <summary>
        /// Takes the values of a definition received from a live session; parents are looked up by
        /// findItem.
        /// </summary>
        public virtual void Update(FlowContentItemDefinition definition, Func<Guid, ContentItem> findItem)
        {
            Position = new Point(definition.X, definition.Y);
            Width = definition.Width;
            Height = definition.Height;
            ScaleFactor = definition.ScaleFactor;
            Rotation = definition.Rotation;
            ColorID = definition.ColorId;
            ImportanceLevel = definition.Importance;
            IsShape = definition.IsShape;
            IsVisible = definition.IsVisible;
            SemanticType = definition.SemanticType ?? SemanticTypes.Normal;
            Parent = string.IsNullOrEmpty(definition.ParentId) ? null : findItem(definition.ParentId.ToGuidFromSchemaIdString());
            LeftChildNodesCollapsed = definition.LeftChildNodesCollapsed;
            RightChildNodesCollapsed = definition.RightChildNodesCollapsed;
            ParentEdgeStyleID = definition.ParentEdgeStyleId;
            ParentEdgeDashStyleID = definition.ParentEdgeDashStyleId;
            ParentEdgeColorID = definition.ParentEdgeColorId;
            ParentEdgeOriginIcon = definition.ParentEdgeOriginIcon;
            ParentEdgeTargetIcon = definition.ParentEdgeTargetIcon;
            OverrideGroupStyle = definition.OverrideGroupStyle;
            SourceApplication = definition.SourceApplication;
            ImageSource = definition.ImageSource;
            Time = definition.Time;

            var reactions = definition.Reactions.Select(r => new ReactionObject { Type = r.Type, Content = r.Content }).ToList();
            if (!reactions.SequenceEqual(Reactions))
            {
                Reactions.Clear();
                foreach (ReactionObject reaction in reactions)
                {
                    Reactions.Add(reaction);
                }
            }
        }

        /// <summary>
        /// The empty definition of this kind of note.
        /// </summary>
        protected abstract FlowContentItemDefinition CreateDefinition();

        protected virtual void WriteDefinition(FlowContentItemDefinition definition)
        {
            definition.Id = GUID.ToSchemaIdString();
            definition.X = Position.X;
            definition.Y = Position.Y;
            definition.Width = Width;
            definition.Height = Height;
            definition.ScaleFactor = ScaleFactor;
            definition.Rotation = Rotation;
            definition.ColorId = ColorID;
            definition.Importance = ImportanceLevel;
            definition.IsShape = IsShape;
            definition.IsVisible = IsVisible;
            definition.SemanticType = SemanticType;
            definition.ParentId = Parent?.GUID.ToSchemaIdString();
            definition.LeftChildNodesCollapsed = LeftChildNodesCollapsed;
            definition.RightChildNodesCollapsed = RightChildNodesCollapsed;
            definition.ParentEdgeStyleId = ParentEdgeStyleID;
            definition.ParentEdgeDashStyleId = ParentEdgeDashStyleID;
            definition.ParentEdgeColorId = ParentEdgeColorID;
            definition.ParentEdgeOriginIcon = ParentEdgeOriginIcon;
            definition.ParentEdgeTargetIcon = ParentEdgeTargetIcon;
            definition.OverrideGroupStyle = OverrideGroupStyle;
            definition.SourceApplication = SourceApplication;
            definition.ImageSource = ImageSource;
            definition.Time = Time;
            definition.Reactions = Reactions.Select(r => new ReactionDefinition { Type = r.Type, Content = r.Content }).ToList();
        }

        private void OnReactionsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            ReactionsCollectionChanged?.Invoke(this, e);
        }

        [OnDeserializing]
        private void OnDeserializing(StreamingContext context)
        {
            // The serializer makes the object without a constructor.
            _scaleFactor = 1;
            _isVisible = true;
            _parentEdgeStyleId = -1;
            _parentEdgeDashStyleId = -1;
            _parentEdgeColorId = -1;
            Reactions = new ObservableCollection<ReactionObject>();
        }

        /// <summary>
        /// The end of an edit: the note and its position and size before the edit.
        /// </summary>
        public class EditFinishedEventArgs : EventArgs
        {
            public EditFinishedEventArgs(ContentItem element, Point oldPosition, Size oldSize)
            {
                Element = element;
                OldPosition = oldPosition;
                OldSize = oldSize;
            }

            public ContentItem Element { get; }

            public Point OldPosition { get; }

            public Size OldSize { get; }
        }
    }
}
