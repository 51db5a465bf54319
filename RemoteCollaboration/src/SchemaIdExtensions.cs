using System;

namespace RemoteCollaboration
{
    /// <summary>
    /// Item ids on the collaboration server are strings; a local Guid id is written as its 32 hex
    /// digits.
    /// </summary>
    public static class SchemaIdExtensions
    {
        public static string ToSchemaIdString(this Guid id)
        {
            return id.ToString("N");
        }

        public static Guid ToGuidFromSchemaIdString(this string schemaId)
        {
            return Guid.Parse(schemaId);
        }
    }
}
