namespace Pinboard.View.ContextMenu
{
    using System;

    /// <summary>
    /// StyleId is the chosen thickness skid item's Value, unboxed to int.
    /// </summary>
    public class ChangeStyleEventArgs : EventArgs
    {
        #region Properties

        /// <summary>
        ///     The id of the line style to change to
        /// </summary>
        public int StyleId { get; set; }

        #endregion
    }
}
