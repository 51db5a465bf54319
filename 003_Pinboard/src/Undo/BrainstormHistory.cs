using InputFramework.MultiUserControls.AnyUndo;

namespace Pinboard.Undo
{
    /// <summary>
    /// Pinboard's history; HistoryManager begins each batch as a BrainstormAdvancedBatchOperation,
    /// so the cascading rules over content items apply.
    /// </summary>
    public class BrainstormHistory : History
    {
    }
}
