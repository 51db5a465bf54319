namespace Pinboard.View.ContextMenu
{
    using System;

    /// <summary>
    /// DashStyleId is the chosen dash skid item's Value, unboxed to int.
    /// </summary>
    public class ChangeDashEventArgs : EventArgs
    {
        #region Properties

        /// <summary>
        ///     The id of the dash style to change to
        /// </summary>
        public int DashStyleId { get; set; }

        #endregion
    }
}
