namespace Pinboard.Undo.Operations
{
    /// <summary>
    /// An operation that moves an item from one position to another.
    /// </summary>
    public interface ITranslationOperation
    {
    }
}
