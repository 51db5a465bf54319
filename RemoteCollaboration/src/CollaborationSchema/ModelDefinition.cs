using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace RemoteCollaboration.CollaborationSchema
{
    /// <summary>
    /// The definition of one document item as the collaboration server keeps it.
    /// </summary>
    public class ModelDefinition
    {
        public string Id { get; set; }

        /// <summary>
        /// Fields of a received definition that this client has no property for; they are written
        /// back unchanged, so a newer client's data survives a round trip through this one.
        /// </summary>
        [JsonExtensionData]
        public IDictionary<string, JToken> _extraData;
    }
}
