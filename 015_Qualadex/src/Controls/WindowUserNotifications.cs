using System.Windows;
using System.Windows.Controls;
using InputFramework.MultiUserControls;

namespace Qualadex.Controls
{
    /// <summary>
    /// The user notifications of a window: message boxes owned by the window, and the processing feedback as a
    /// wait cursor plus a message panel over the window's content panel while any feedback is open (the
    /// framework's UserNotifications).
    /// </summary>
    public class WindowUserNotifications : UserNotifications
    {
        public WindowUserNotifications(Window owner, Panel feedbackHost)
            : base(owner, feedbackHost)
        {
        }
    }
}
