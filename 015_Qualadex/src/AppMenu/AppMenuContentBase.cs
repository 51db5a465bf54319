namespace Qualadex.AppMenu.AppMenuContentManager
{
    /// <summary>
    /// Base of the app menu's content pages.
    /// </summary>
    public abstract class AppMenuContentBase
    {
        /// <summary>
        /// Commands that may have to wait for the user to save the current document first.
        /// </summary>
        public enum AppMenuCommands
        {
            Close,
            New,
            NewWithBackground,
            Open
        }
    }
}
