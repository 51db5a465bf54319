using System.Windows;
using System.Windows.Media;

namespace InputFramework.MultiUserControls.Input.PageManagerManipulation
{
    /// <summary>
    /// A page manager whose view the navigation behaviors pan and zoom. The view transform is a
    /// group of translate (ViewTranslation), scale (ViewScale) and matrix (ViewMatrixTransform),
    /// applied in that order; the behaviors put a user's pan and zoom into the matrix.
    /// </summary>
    public interface IPageManager
    {
        /// <summary>
        /// The element whose input the behaviors listen to; positions are taken relative to it.
        /// </summary>
        UIElement ManipulationRoot { get; }

        TransformGroup ViewTransform { get; }

        MatrixTransform ViewMatrixTransform { get; set; }

        double MinMultiTouchScaleFactor { get; set; }

        double MaxMultiTouchScaleFactor { get; set; }

        bool IsPerformingAnimations { get; }

        bool OverviewModeEnabled { get; }
    }
}
