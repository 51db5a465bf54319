using Pinboard.DataModel;

namespace Pinboard.Undo.Operations
{
    /// <summary>
    /// An operation on one connection: the history merges and chains the operations on the same
    /// connection through it.
    /// </summary>
    public interface IConnectionOperation
    {
        ItemConnection Connection { get; }
    }
}
