using System;
using Pinboard.DataModel;
using RemoteCollaboration.CollaborationSchema;

namespace FlowInterop
{
    public static class PageDefinitionExtensions
    {
        /// <summary>
        /// The board page of a page definition (the page a presenter shows).
        /// </summary>
        public static object ToModel(this PageDefinition definition, Func<Guid, ContentItem> findItem)
        {
            return new PageModel(definition.Column, definition.Row, definition.Name);
        }
    }
}
