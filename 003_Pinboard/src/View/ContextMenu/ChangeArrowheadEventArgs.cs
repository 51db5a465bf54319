namespace Pinboard.View.ContextMenu
{
    using System;

    /// <summary>
    /// Raised by ConnectionArrowheadHandle. A skid value that is not a string arrives as a null
    /// ArrowheadName.
    /// </summary>
    public class ChangeArrowheadEventArgs : EventArgs
    {
        #region Properties

        /// <summary>
        ///     The name of the arrowhead to change to
        /// </summary>
        public string ArrowheadName { get; set; }

        /// <summary>
        ///     True if this handle is on the arrowhead for the Origin element of the neighborhood connection, false if it is for
        ///     the target item
        /// </summary>
        public bool Origin { get; set; }

        #endregion
    }
}
