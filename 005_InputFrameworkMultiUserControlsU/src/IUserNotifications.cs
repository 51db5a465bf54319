/*
 * Contract for asynchronous user dialogs: messages for exceptions, information, warnings and
 * errors, questions answered with yes, no or cancel, and free text input. The processing-feedback
 * methods return an IDisposable, so a caller can scope the feedback with a using block. Its
 * rolling messages can be replaced through a separate method. The text parameters are marked as
 * localizable.
 */
namespace InputFramework.MultiUserControls.Utilities
{
    using System;
    using System.ComponentModel;
    using System.Threading.Tasks;

    public interface IUserNotifications
    {
        Task ShowExceptionAsync([Localizable(true)] string description, [Localizable(true)] string title, Exception exception);

        Task ShowInformationAsync([Localizable(true)] string description, [Localizable(true)] string title);

        Task ShowWarningAsync([Localizable(true)] string description, [Localizable(true)] string title);

        Task ShowErrorAsync([Localizable(true)] string description, [Localizable(true)] string title);

        Task<bool> AskToContinue([Localizable(true)] string question, [Localizable(true)] string title);

        Task<bool> AskYesOrNo([Localizable(true)] string question, [Localizable(true)] string title);

        /// <summary>
        /// The nullable result leaves a third value beside true and false for the cancel answer.
        /// </summary>
        Task<bool?> AskYesOrNoOrCancel([Localizable(true)] string question, [Localizable(true)] string title, bool userCanCancel);

        Task<string> AskForTextInput([Localizable(true)] string message, string textFieldValue);

        IDisposable ShowProcessingFeedback([Localizable(true)] params string[] rollingMessages);

        IDisposable ShowProcessingFeedbackDelayed(TimeSpan minimumShowDuration, [Localizable(true)] params string[] rollingMessages);

        void UpdateProcessingFeedbackMessages([Localizable(true)] params string[] rollingMessages);
    }
}
