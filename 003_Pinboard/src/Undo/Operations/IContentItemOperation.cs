using System;
using Pinboard.DataModel;

namespace Pinboard.Undo.Operations
{
    /// <summary>
    /// An operation on one content item, known by its Guid: the history finds the operations on an
    /// item and their dependencies through it.
    /// </summary>
    public interface IContentItemOperation
    {
        ContentItem Element { get; }

        Guid Guid { get; }
    }
}
