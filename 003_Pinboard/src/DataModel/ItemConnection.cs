using System;
using System.Runtime.Serialization;
using FlowInterop;
using RemoteCollaboration;
using RemoteCollaboration.CollaborationSchema;

namespace Pinboard.DataModel
{
    /// <summary>
    /// A connection (twine) from one note to another, by their Guids, with its colour, line strength
    /// (StyleID), dash style and the arrowheads at both ends (NoHeadIcon for none). Active while both
    /// ends are shown (not packed in a group).
    /// </summary>
    [DataContract(IsReference = true)]
    public class ItemConnection : DataModelBase, IHaveId
    {
        /// <summary>
        /// The arrowhead name for an end without arrowhead.
        /// </summary>
        public const string NoHeadIcon = "NoHead";

        private Guid _guid;
        private Guid _originGuid;
        private Guid _targetGuid;
        private bool _active;
        private int _colorId;
        private int _styleId;
        private int _dashStyleId;
        private string _originIcon;
        private string _targetIcon;

        /// <summary>
        /// A connection between two notes; an end that is null is left unset (Guid.Empty).
        /// </summary>
        public ItemConnection(ContentItem origin, ContentItem target)
            : this(origin?.GUID ?? Guid.Empty, target?.GUID ?? Guid.Empty)
        {
        }

        /// <summary>
        /// A copy of a connection, with the same identity.
        /// </summary>
        public ItemConnection(ItemConnection connection)
        {
            _guid = connection.GUID;
            _originGuid = connection.OriginGUID;
            _targetGuid = connection.TargetGUID;
            _active = connection.Active;
            _colorId = connection.ColorID;
            _styleId = connection.StyleID;
            _dashStyleId = connection.DashStyleID;
            _originIcon = connection.OriginIcon;
            _targetIcon = connection.TargetIcon;
        }

        internal ItemConnection(Guid originGuid, Guid targetGuid)
        {
            _guid = Guid.NewGuid();
            _originGuid = originGuid;
            _targetGuid = targetGuid;
            _active = true;
            _originIcon = NoHeadIcon;
            _targetIcon = NoHeadIcon;
        }

        [DataMember]
        public Guid GUID
        {
            get { return _guid; }
            private set { _guid = value; }
        }

        [DataMember]
        public Guid OriginGUID
        {
            get { return _originGuid; }
            set { SetProperty(ref _originGuid, value); }
        }

        [DataMember]
        public Guid TargetGUID
        {
            get { return _targetGuid; }
            set { SetProperty(ref _targetGuid, value); }
        }

        [DataMember]
        public bool Active
        {
            get { return _active; }
            set { SetProperty(ref _active, value); }
        }

        [DataMember]
        public int ColorID
        {
            get { return _colorId; }
            set { SetProperty(ref _colorId, value); }
        }

        [DataMember]
        public int StyleID
        {
            get { return _styleId; }
            set { SetProperty(ref _styleId, value); }
        }

        [DataMember]
        public int DashStyleID
        {
            get { return _dashStyleId; }
            set { SetProperty(ref _dashStyleId, value); }
        }

        [DataMember]
        public string OriginIcon
        {
            get { return _originIcon; }
            set { SetProperty(ref _originIcon, value); }
        }

        [DataMember]
        public string TargetIcon
        {
            get { return _targetIcon; }
            set { SetProperty(ref _targetIcon, value); }
        }

        /// <summary>
        /// Gives the connection a new identity and returns it (for a copy).
        /// </summary>
        public ItemConnection UpdateGUID()
        {
            GUID = Guid.NewGuid();
            return this;
        }

        internal void SetGuid(Guid guid)
        {
            GUID = guid;
        }

        public override ModelDefinition ToDefinition()
        {
            return new FlowItemConnectionDefinition
            {
                Id = GUID.ToSchemaIdString(),
                OriginId = OriginGUID.ToSchemaIdString(),
                TargetId = TargetGUID.ToSchemaIdString(),
                Active = Active,
                ColorId = ColorID,
                StyleId = StyleID,
                DashStyleId = DashStyleID,
                OriginIcon = OriginIcon,
                TargetIcon = TargetIcon
            };
        }

        /// <summary>
        /// Takes the values of a definition received from a live session.
        /// </summary>
        public void Update(FlowItemConnectionDefinition definition, Func<Guid, ContentItem> findItem)
        {
            OriginGUID = definition.OriginId.ToGuidFromSchemaIdString();
            TargetGUID = definition.TargetId.ToGuidFromSchemaIdString();
            Active = definition.Active;
            ColorID = definition.ColorId;
            StyleID = definition.StyleId;
            DashStyleID = definition.DashStyleId;
            OriginIcon = definition.OriginIcon ?? NoHeadIcon;
            TargetIcon = definition.TargetIcon ?? NoHeadIcon;
        }
    }
}
