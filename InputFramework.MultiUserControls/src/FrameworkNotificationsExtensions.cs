using System;
using System.Windows;

namespace InputFramework.MultiUserControls
{
    /// <summary>
    /// Processing feedback asked for by any element: it is shown by the UserNotifications of the element's window.
    /// </summary>
    public static class FrameworkNotificationsExtensions
    {
        /// <summary>
        /// Shows the feedback over the element's window until the returned object is disposed.
        /// </summary>
        public static IDisposable ShowProcessingFeedback(this FrameworkElement element, params string[] rollingMessages)
        {
            return GetUserNotifications(element).ShowProcessingFeedback(rollingMessages);
        }

        /// <summary>
        /// Replaces the messages of the feedback open over the element's window.
        /// </summary>
        public static void UpdateProcessingFeedbackMessages(this FrameworkElement element, params string[] rollingMessages)
        {
            GetUserNotifications(element).UpdateProcessingFeedbackMessages(rollingMessages);
        }

        private static UserNotifications GetUserNotifications(FrameworkElement element)
        {
            return UserNotifications.GetUserNotifications(Window.GetWindow(element));
        }
    }
}
