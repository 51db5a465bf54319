using System;
using System.IO;
using InputFramework.MultiUserControls.Dialogs;
using InputFramework.MultiUserControls.Resources.i18n;
using InputFramework.MultiUserControls.Utilities;

namespace InputFramework.MultiUserControls.Files
{
    /// <summary>
    /// The document types of the suite's apps. The current app is the one whose scheme is
    /// DocumentUrl.DefaultApplicationScheme (set at each app's start): Flow (Pinboard) documents
    /// are "*.flow", Sketch (Qualadex) documents "*.sketch", Paper documents "*.paper".
    /// </summary>
    public static class JalnezoFileType
    {
        /// <summary>
        /// The extension of the current app's documents, without the dot.
        /// </summary>
        public static string GetCurrentAppFileExtension()
        {
            return GetFileExtension(GetCurrentAppScheme());
        }

        /// <summary>
        /// The filter for the current app's documents.
        /// </summary>
        public static FileDialogFilter GetCurrentAppFilesDialogFilter()
        {
            DocumentUrl.Schemes scheme = GetCurrentAppScheme();
            return new FileDialogFilter(GetFileExtension(scheme), GetDisplayName(scheme), "*." + GetFileExtension(scheme));
        }

        /// <summary>
        /// The filter for the documents of all the suite's apps.
        /// </summary>
        public static FileDialogFilter GetJalnezoFilesDialogFilter()
        {
            string pattern = string.Empty;
            foreach (DocumentUrl.Schemes scheme in Enum.GetValues(typeof(DocumentUrl.Schemes)))
            {
                pattern += (pattern.Length > 0 ? ";" : string.Empty) + "*." + GetFileExtension(scheme);
            }
            return new FileDialogFilter("jalnezo", CommonTx.FileDialogFilter_Jalnezo_documents, pattern);
        }

        /// <summary>
        /// The current app's folder under the user's application data (galrotix/&lt;app&gt;).
        /// </summary>
        internal static string GetAppDataFolder()
        {
            string app = DocumentUrl.DefaultApplicationScheme.HasValue ? GetFileExtension(DocumentUrl.DefaultApplicationScheme.Value) : "common";
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "galrotix", app);
        }

        private static DocumentUrl.Schemes GetCurrentAppScheme()
        {
            if (!DocumentUrl.DefaultApplicationScheme.HasValue)
            {
                throw new InvalidOperationException(nameof(DocumentUrl.DefaultApplicationScheme) + " has not been set yet");
            }
            return DocumentUrl.DefaultApplicationScheme.Value;
        }

        private static string GetFileExtension(DocumentUrl.Schemes scheme)
        {
            return scheme.ToString().ToLowerInvariant();
        }

        private static string GetDisplayName(DocumentUrl.Schemes scheme)
        {
            switch (scheme)
            {
                case DocumentUrl.Schemes.Flow:
                    return CommonTx.FileDialogFilter_Jalnezo_Flow_document;
                case DocumentUrl.Schemes.Sketch:
                    return CommonTx.FileDialogFilter_Jalnezo_Sketch_document;
                default:
                    return CommonTx.FileDialogFilter_Jalnezo_Paper_document;
            }
        }
    }
}
