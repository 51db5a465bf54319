using System;
using Pinboard.DataModel;
using RemoteCollaboration;
using RemoteCollaboration.CollaborationSchema;

namespace FlowInterop
{
    /// <summary>
    /// A connection between two notes in a live session.
    /// </summary>
    public class FlowItemConnectionDefinition : ModelDefinition
    {
        public string OriginId { get; set; }

        public string TargetId { get; set; }

        public bool Active { get; set; } = true;

        public int ColorId { get; set; }

        public int StyleId { get; set; }

        public int DashStyleId { get; set; }

        public string OriginIcon { get; set; }

        public string TargetIcon { get; set; }

        /// <summary>
        /// The board connection of this definition, with its Guid.
        /// </summary>
        public object ToModel(Func<Guid, ContentItem> findItem)
        {
            var connection = new ItemConnection(OriginId.ToGuidFromSchemaIdString(), TargetId.ToGuidFromSchemaIdString());
            connection.SetGuid(Id.ToGuidFromSchemaIdString());
            connection.Update(this, findItem);
            return connection;
        }
    }
}
