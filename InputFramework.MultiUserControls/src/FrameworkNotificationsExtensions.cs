using System;
using System.Threading.Tasks;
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

        /// <summary>
        /// Shows the feedback over the element's window until the returned object is disposed,
        /// and at least for the minimum duration.
        /// </summary>
        public static IDisposable ShowProcessingFeedbackDelayed(this FrameworkElement element, TimeSpan minimumShowDuration, params string[] rollingMessages)
        {
            return GetUserNotifications(element).ShowProcessingFeedbackDelayed(minimumShowDuration, rollingMessages);
        }

        /// <summary>
        /// Tells the user of the exception over the element's window.
        /// </summary>
        public static Task ShowExceptionAsync(this FrameworkElement element, string description, string title, Exception exception)
        {
            return GetUserNotifications(element).ShowExceptionAsync(description, title, exception);
        }

        /// <summary>
        /// Shows an information over the element's window.
        /// </summary>
        public static Task ShowInformationAsync(this FrameworkElement element, string description, string title)
        {
            return GetUserNotifications(element).ShowInformationAsync(description, title);
        }

        /// <summary>
        /// Asks the user for a text over the element's window; null when cancelled.
        /// </summary>
        public static Task<string> AskForTextInput(this FrameworkElement element, string message, string textFieldValue)
        {
            return GetUserNotifications(element).AskForTextInput(message, textFieldValue);
        }

        private static UserNotifications GetUserNotifications(FrameworkElement element)
        {
            return UserNotifications.GetUserNotifications(Window.GetWindow(element));
        }
    }
}
