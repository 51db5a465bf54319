using System;

namespace Pinboard.DataModel
{
    /// <summary>
    /// A model known by a Guid on the board and in a live session.
    /// </summary>
    public interface IHaveId
    {
        Guid GUID { get; }
    }
}
