namespace Paper.View
{
    /// <summary>
    /// A panel of the main window that NavigationHelper shows and hides: page overview, group
    /// overview, temporary group, single page and filter.
    /// </summary>
    public interface IItemPanel
    {
        /// <summary>
        /// WPF's visibility of the panel.
        /// </summary>
        bool IsVisible { get; }
    }
}
