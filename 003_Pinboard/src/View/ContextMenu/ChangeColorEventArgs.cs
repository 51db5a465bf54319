namespace Pinboard.View.ContextMenu
{
    using System;

    /// <summary>
    /// ColorId is parsed from the colour skid's string parameter.
    /// </summary>
    public class ChangeColorEventArgs : EventArgs
    {
        #region Properties

        /// <summary>
        ///     The id of the color to change to
        /// </summary>
        public int ColorId { get; set; }

        #endregion
    }
}
