using InputFramework.MultiUserControls.Resources.i18n;

namespace InputFramework.MultiUserControls.Dialogs
{
    /// <summary>
    /// The processing feedback shown while the app works (IUserNotifications.ShowProcessingFeedback).
    /// </summary>
    public static class FeedbackWindow
    {
        /// <summary>
        /// The standard messages of the feedback, in the current UI language. Undo and Redo hold
        /// "%d" for the number of changes.
        /// </summary>
        public static class FeedbackMessages
        {
            public static string ModalDialog => CommonTx.FeedbackMessages_ModalDialog;

            public static string Drop => CommonTx.FeedbackMessages_Drop;

            public static string DropBridging => CommonTx.FeedbackMessages_DropBridging;

            public static string Exporting => CommonTx.FeedbackMessages_Exporting;

            public static string GeneralBridging1 => CommonTx.FeedbackMessages_GeneralBridging1;

            public static string GeneralBridging2 => CommonTx.FeedbackMessages_GeneralBridging2;

            public static string Grouping => CommonTx.FeedbackMessages_Grouping;

            public static string FilteringPages => CommonTx.FeedbackMessages_FilteringPages;

            public static string Copy => CommonTx.FeedbackMessages_Copy;

            public static string CopyBridging => CommonTx.FeedbackMessages_CopyBridging;

            public static string Cut => CommonTx.FeedbackMessages_Cut;

            public static string CutBridging => CommonTx.FeedbackMessages_CutBridging;

            public static string Undo => CommonTx.FeedbackMessages_Undo;

            public static string Redo => CommonTx.FeedbackMessages_Redo;
        }
    }
}
