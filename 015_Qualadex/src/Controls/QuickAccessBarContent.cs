using InputFramework.MultiUserControls.Utilities;

namespace Qualadex.Controls
{
    /// <summary>
    /// State of the page quick access bar (page navigation, overview, undo of the app menu user): whether it is
    /// shown and the horizontal centre of the editing area beside it, in window coordinates.
    /// </summary>
    public class QuickAccessBarContent : BindableObject
    {
        private double _position;
        private bool _isVisible = true;

        public double Position
        {
            get { return _position; }
            set
            {
                if (_position != value)
                {
                    _position = value;
                    OnPropertyChanged(nameof(Position));
                }
            }
        }

        public bool IsVisible
        {
            get { return _isVisible; }
            set
            {
                if (_isVisible != value)
                {
                    _isVisible = value;
                    OnPropertyChanged(nameof(IsVisible));
                }
            }
        }
    }
}
