namespace Pinboard.View.ContextMenu
{
    /// <summary>
    /// A context menu opened on a connection; only one is open per device or user.
    /// </summary>
    public interface IConnectionHandle
    {
        void Close();
    }
}
