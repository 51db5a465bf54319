using System.Windows;

namespace InputFramework.MultiUserControls.Input.Snapping
{
    /// <summary>
    /// Decides where a moved or dropped selection goes.
    /// </summary>
    public interface ISnappingStrategy
    {
        /// <summary>
        /// The bounds the selection gets when it is moved to bounds.
        /// </summary>
        Rect Snap(Rect bounds);
    }
}
