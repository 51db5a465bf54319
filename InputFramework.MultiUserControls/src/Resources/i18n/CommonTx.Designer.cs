namespace InputFramework.MultiUserControls.Resources.i18n
{
    /// <summary>
    ///   A strongly-typed resource class for the framework's common texts (CommonTx.resx),
    ///   written in the form ResGen produces.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class CommonTx
    {
        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        internal CommonTx()
        {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    resourceMan = new global::System.Resources.ResourceManager("InputFramework.MultiUserControls.Resources.i18n.CommonTx", typeof(CommonTx).Assembly);
                }
                return resourceMan;
            }
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        /// <summary>
        ///   Looks up a localized string similar to Choose
        /// </summary>
        public static string Choose
        {
            get { return ResourceManager.GetString("Choose", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Connectivity check failed
        /// </summary>
        public static string Connectivity_check_failure_title
        {
            get { return ResourceManager.GetString("Connectivity_check_failure_title", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Application error
        /// </summary>
        public static string Error_Title_Application_error
        {
            get { return ResourceManager.GetString("Error_Title_Application_error", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Export
        /// </summary>
        public static string Export
        {
            get { return ResourceManager.GetString("Export", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Export failed. Show more information?
        /// </summary>
        public static string Export_Error_Message_Export_failed__Show_more_information_
        {
            get { return ResourceManager.GetString("Export_Error_Message_Export_failed__Show_more_information_", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to The document could not be exported. Check if you may write to the chosen folder and the file is not open in another program.
        /// </summary>
        public static string Export_Error_Message_The_document_could_not_be_exported__Check_if_you
        {
            get { return ResourceManager.GetString("Export_Error_Message_The_document_could_not_be_exported__Check_if_you", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to The document could not be exported. Insufficient memory (RAM).
        /// </summary>
        public static string Export_Error_Message_The_document_could_not_be_exported__Insufficient_Memory_RAM_
        {
            get { return ResourceManager.GetString("Export_Error_Message_The_document_could_not_be_exported__Insufficient_Memory_RAM_", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Export failed
        /// </summary>
        public static string Export_Error_Title_Export_failed
        {
            get { return ResourceManager.GetString("Export_Error_Title_Export_failed", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to GIF
        /// </summary>
        public static string FileDialogFilter_GIF
        {
            get { return ResourceManager.GetString("FileDialogFilter_GIF", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Images
        /// </summary>
        public static string FileDialogFilter_Images
        {
            get { return ResourceManager.GetString("FileDialogFilter_Images", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to JPEG
        /// </summary>
        public static string FileDialogFilter_JPEG
        {
            get { return ResourceManager.GetString("FileDialogFilter_JPEG", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Jalnezo Flow document
        /// </summary>
        public static string FileDialogFilter_Jalnezo_Flow_document
        {
            get { return ResourceManager.GetString("FileDialogFilter_Jalnezo_Flow_document", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Jalnezo Paper document
        /// </summary>
        public static string FileDialogFilter_Jalnezo_Paper_document
        {
            get { return ResourceManager.GetString("FileDialogFilter_Jalnezo_Paper_document", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Jalnezo Sketch document
        /// </summary>
        public static string FileDialogFilter_Jalnezo_Sketch_document
        {
            get { return ResourceManager.GetString("FileDialogFilter_Jalnezo_Sketch_document", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Jalnezo documents
        /// </summary>
        public static string FileDialogFilter_Jalnezo_documents
        {
            get { return ResourceManager.GetString("FileDialogFilter_Jalnezo_documents", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to PDF
        /// </summary>
        public static string FileDialogFilter_PDF
        {
            get { return ResourceManager.GetString("FileDialogFilter_PDF", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to PDF (compressed)
        /// </summary>
        public static string FileDialogFilter_PDF__compressed_
        {
            get { return ResourceManager.GetString("FileDialogFilter_PDF__compressed_", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to PDF documents
        /// </summary>
        public static string FileDialogFilter_PDF_documents
        {
            get { return ResourceManager.GetString("FileDialogFilter_PDF_documents", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to PNG
        /// </summary>
        public static string FileDialogFilter_PNG
        {
            get { return ResourceManager.GetString("FileDialogFilter_PNG", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to PNG (single file, no background)
        /// </summary>
        public static string FileDialogFilter_PNG__single_file__no_background_
        {
            get { return ResourceManager.GetString("FileDialogFilter_PNG__single_file__no_background_", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to PowerPoint presentations
        /// </summary>
        public static string FileDialogFilter_PowerPoint_presentations
        {
            get { return ResourceManager.GetString("FileDialogFilter_PowerPoint_presentations", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to SVG
        /// </summary>
        public static string FileDialogFilter_SVG
        {
            get { return ResourceManager.GetString("FileDialogFilter_SVG", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Select download folder
        /// </summary>
        public static string FileDialog_Title_Select_download_folder
        {
            get { return ResourceManager.GetString("FileDialog_Title_Select_download_folder", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Select import file
        /// </summary>
        public static string FileDialog_Title_Select_import_file
        {
            get { return ResourceManager.GetString("FileDialog_Title_Select_import_file", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Paper inbox
        /// </summary>
        public static string ImportContent_Button_Content_PaperInbox
        {
            get { return ResourceManager.GetString("ImportContent_Button_Content_PaperInbox", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Drag and drop paper notes onto the canvas
        /// </summary>
        public static string ImportContent_Title_Drag_drop_paper_notes_to_canvas
        {
            get { return ResourceManager.GetString("ImportContent_Title_Drag_drop_paper_notes_to_canvas", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to The selected file cannot be imported. Show more information?
        /// </summary>
        public static string Import_Error_Message_Cannot_import_selected_file_more_info
        {
            get { return ResourceManager.GetString("Import_Error_Message_Cannot_import_selected_file_more_info", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to The selected file(s) cannot be imported.
        /// </summary>
        public static string Import_Error_Message_The_selected_file_s__cannot_be_imported
        {
            get { return ResourceManager.GetString("Import_Error_Message_The_selected_file_s__cannot_be_imported", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Import failed
        /// </summary>
        public static string Import_Error_Title_Import_failed
        {
            get { return ResourceManager.GetString("Import_Error_Title_Import_failed", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Download copy
        /// </summary>
        public static string Menu_Download_copy
        {
            get { return ResourceManager.GetString("Menu_Download_copy", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Exit
        /// </summary>
        public static string Menu_Exit
        {
            get { return ResourceManager.GetString("Menu_Exit", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Export
        /// </summary>
        public static string Menu_Export
        {
            get { return ResourceManager.GetString("Menu_Export", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Help
        /// </summary>
        public static string Menu_Help
        {
            get { return ResourceManager.GetString("Menu_Help", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Import
        /// </summary>
        public static string Menu_Import
        {
            get { return ResourceManager.GetString("Menu_Import", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to New
        /// </summary>
        public static string Menu_New
        {
            get { return ResourceManager.GetString("Menu_New", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Open
        /// </summary>
        public static string Menu_Open
        {
            get { return ResourceManager.GetString("Menu_Open", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Options
        /// </summary>
        public static string Menu_Options
        {
            get { return ResourceManager.GetString("Menu_Options", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Save as
        /// </summary>
        public static string Menu_Save_as
        {
            get { return ResourceManager.GetString("Menu_Save_as", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Share
        /// </summary>
        public static string Menu_Share
        {
            get { return ResourceManager.GetString("Menu_Share", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Create a new document
        /// </summary>
        public static string Menu_ToolTip_Create_a_new_document
        {
            get { return ResourceManager.GetString("Menu_ToolTip_Create_a_new_document", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Download a copy of this document
        /// </summary>
        public static string Menu_ToolTip_Download_a_copy_of_this_document
        {
            get { return ResourceManager.GetString("Menu_ToolTip_Download_a_copy_of_this_document", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Exit the application
        /// </summary>
        public static string Menu_ToolTip_Exit_the_application
        {
            get { return ResourceManager.GetString("Menu_ToolTip_Exit_the_application", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Export document
        /// </summary>
        public static string Menu_ToolTip_Export_document
        {
            get { return ResourceManager.GetString("Menu_ToolTip_Export_document", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Get information about this workspace
        /// </summary>
        public static string Menu_ToolTip_Get_information_about_this_workspace
        {
            get { return ResourceManager.GetString("Menu_ToolTip_Get_information_about_this_workspace", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Import items to document
        /// </summary>
        public static string Menu_ToolTip_Import_items_to_document
        {
            get { return ResourceManager.GetString("Menu_ToolTip_Import_items_to_document", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Open an existing document
        /// </summary>
        public static string Menu_ToolTip_Open_an_existing_document
        {
            get { return ResourceManager.GetString("Menu_ToolTip_Open_an_existing_document", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Open help and about info
        /// </summary>
        public static string Menu_ToolTip_Open_help_and_about_info
        {
            get { return ResourceManager.GetString("Menu_ToolTip_Open_help_and_about_info", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Open options
        /// </summary>
        public static string Menu_ToolTip_Open_options
        {
            get { return ResourceManager.GetString("Menu_ToolTip_Open_options", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Save document as
        /// </summary>
        public static string Menu_ToolTip_Save_document_as
        {
            get { return ResourceManager.GetString("Menu_ToolTip_Save_document_as", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Share document online
        /// </summary>
        public static string Menu_ToolTip_Share_document_online
        {
            get { return ResourceManager.GetString("Menu_ToolTip_Share_document_online", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Workspace
        /// </summary>
        public static string Menu_Workspace
        {
            get { return ResourceManager.GetString("Menu_Workspace", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Online document (id or link)
        /// </summary>
        public static string OpenContent_Label_Online_document_id_or_link
        {
            get { return ResourceManager.GetString("OpenContent_Label_Online_document_id_or_link", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to An application restart is required to change the language.
        /// </summary>
        public static string OptionsContent_ChangeLanguage_Title_An_application_restart_is_required
        {
            get { return ResourceManager.GetString("OptionsContent_ChangeLanguage_Title_An_application_restart_is_required", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Restart required
        /// </summary>
        public static string OptionsContent_ChangeLanguage_Title_Restart_required
        {
            get { return ResourceManager.GetString("OptionsContent_ChangeLanguage_Title_Restart_required", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to The selected item cannot be pasted. Show more information?
        /// </summary>
        public static string Paste_Error_Message_Cannot_paste_selected_file
        {
            get { return ResourceManager.GetString("Paste_Error_Message_Cannot_paste_selected_file", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Paste failed
        /// </summary>
        public static string Paste_Error_Title_Paste_failed
        {
            get { return ResourceManager.GetString("Paste_Error_Title_Paste_failed", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Paste warning
        /// </summary>
        public static string Paste_Title_Paste_warning
        {
            get { return ResourceManager.GetString("Paste_Title_Paste_warning", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to almost done...
        /// </summary>
        public static string ProcessingFeedback_almost_done___
        {
            get { return ResourceManager.GetString("ProcessingFeedback_almost_done___", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Connecting to the Jalnezo cloud...
        /// </summary>
        public static string ProgressFeedback_Connecting_to_Jalnezo_cloud_
        {
            get { return ResourceManager.GetString("ProgressFeedback_Connecting_to_Jalnezo_cloud_", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Converting to text...
        /// </summary>
        public static string ProgressFeedback_ConvertToText
        {
            get { return ResourceManager.GetString("ProgressFeedback_ConvertToText", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to This may take a moment...
        /// </summary>
        public static string ProgressFeedback_GeneralBridging1
        {
            get { return ResourceManager.GetString("ProgressFeedback_GeneralBridging1", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Importing {0}...
        /// </summary>
        public static string ProgressFeedback_Importing_X
        {
            get { return ResourceManager.GetString("ProgressFeedback_Importing_X", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Preparing the upload of the current document...
        /// </summary>
        public static string ProgressFeedback_Preparing_upload_of_the_current_document_
        {
            get { return ResourceManager.GetString("ProgressFeedback_Preparing_upload_of_the_current_document_", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Software update check in progress...
        /// </summary>
        public static string ProgressFeedback_UpdateMessage1_Software_update_check_in_progress
        {
            get { return ResourceManager.GetString("ProgressFeedback_UpdateMessage1_Software_update_check_in_progress", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to The software update dialog has been opened.
        /// </summary>
        public static string ProgressFeedback_UpdateMessage2_The_software_update_dialog_has_been_opened
        {
            get { return ResourceManager.GetString("ProgressFeedback_UpdateMessage2_The_software_update_dialog_has_been_opened", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Document is stored online
        /// </summary>
        public static string QuickAccessBar_Cloud_ToolTip_Document_is_stored_online
        {
            get { return ResourceManager.GetString("QuickAccessBar_Cloud_ToolTip_Document_is_stored_online", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Overview
        /// </summary>
        public static string QuickAccessBar_Overview
        {
            get { return ResourceManager.GetString("QuickAccessBar_Overview", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Show hide overview
        /// </summary>
        public static string QuickAccessBar_Overview_ToolTip_Show_hide_overview
        {
            get { return ResourceManager.GetString("QuickAccessBar_Overview_ToolTip_Show_hide_overview", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Page
        /// </summary>
        public static string QuickAccessBar_Page
        {
            get { return ResourceManager.GetString("QuickAccessBar_Page", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Show hide page submenu
        /// </summary>
        public static string QuickAccessBar_Page_ToolTip_Show_hide_page_submenu
        {
            get { return ResourceManager.GetString("QuickAccessBar_Page_ToolTip_Show_hide_page_submenu", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Quick save of the current document
        /// </summary>
        public static string QuickAccessBar_Save_Quick_save_of_the_current_document
        {
            get { return ResourceManager.GetString("QuickAccessBar_Save_Quick_save_of_the_current_document", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Finger drawing mode is turned off
        /// </summary>
        public static string QuickAccessBar_ToolTip_Finger_drawing_mode_is_turned_off
        {
            get { return ResourceManager.GetString("QuickAccessBar_ToolTip_Finger_drawing_mode_is_turned_off", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Finger drawing mode is turned on
        /// </summary>
        public static string QuickAccessBar_ToolTip_Finger_drawing_mode_is_turned_on
        {
            get { return ResourceManager.GetString("QuickAccessBar_ToolTip_Finger_drawing_mode_is_turned_on", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Navigate one page down
        /// </summary>
        public static string QuickAccessBar_ToolTip_Navigate_one_page_down
        {
            get { return ResourceManager.GetString("QuickAccessBar_ToolTip_Navigate_one_page_down", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Navigate one page to the left
        /// </summary>
        public static string QuickAccessBar_ToolTip_Navigate_one_page_to_the_left
        {
            get { return ResourceManager.GetString("QuickAccessBar_ToolTip_Navigate_one_page_to_the_left", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Navigate one page to the right
        /// </summary>
        public static string QuickAccessBar_ToolTip_Navigate_one_page_to_the_right
        {
            get { return ResourceManager.GetString("QuickAccessBar_ToolTip_Navigate_one_page_to_the_right", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Navigate one page up
        /// </summary>
        public static string QuickAccessBar_ToolTip_Navigate_one_page_up
        {
            get { return ResourceManager.GetString("QuickAccessBar_ToolTip_Navigate_one_page_up", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Redo last action
        /// </summary>
        public static string QuickAccessBar_ToolTip_Redo_last_action
        {
            get { return ResourceManager.GetString("QuickAccessBar_ToolTip_Redo_last_action", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Redo last action in visible space
        /// </summary>
        public static string QuickAccessBar_ToolTip_Redo_last_action_in_visible_space
        {
            get { return ResourceManager.GetString("QuickAccessBar_ToolTip_Redo_last_action_in_visible_space", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Redo last action of page below
        /// </summary>
        public static string QuickAccessBar_ToolTip_Redo_last_action_of_page_below
        {
            get { return ResourceManager.GetString("QuickAccessBar_ToolTip_Redo_last_action_of_page_below", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Undo last action
        /// </summary>
        public static string QuickAccessBar_ToolTip_Undo_last_action
        {
            get { return ResourceManager.GetString("QuickAccessBar_ToolTip_Undo_last_action", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Undo last action in visible space
        /// </summary>
        public static string QuickAccessBar_ToolTip_Undo_last_action_in_visible_space
        {
            get { return ResourceManager.GetString("QuickAccessBar_ToolTip_Undo_last_action_in_visible_space", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Undo last action of page below
        /// </summary>
        public static string QuickAccessBar_ToolTip_Undo_last_action_of_page_below
        {
            get { return ResourceManager.GetString("QuickAccessBar_ToolTip_Undo_last_action_of_page_below", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Changing the password failed. Show more information?
        /// </summary>
        public static string RemoteDocument_Error_Message_Changing_the_password_failed_more
        {
            get { return ResourceManager.GetString("RemoteDocument_Error_Message_Changing_the_password_failed_more", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Changing the password for this document failed.
        /// </summary>
        public static string RemoteDocument_Error_Message_Changing_the_password_for_this_document_failed
        {
            get { return ResourceManager.GetString("RemoteDocument_Error_Message_Changing_the_password_for_this_document_failed", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Changing the title failed. Show more information?
        /// </summary>
        public static string RemoteDocument_Error_Message_Changing_title_failed_more
        {
            get { return ResourceManager.GetString("RemoteDocument_Error_Message_Changing_title_failed_more", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to The supplied document password does not meet complexity requirements.
        /// </summary>
        public static string RemoteDocument_Error_Message_The_supplied_document_password_does_not_meet_complexity_requirements
        {
            get { return ResourceManager.GetString("RemoteDocument_Error_Message_The_supplied_document_password_does_not_meet_complexity_requirements", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Failed to change password
        /// </summary>
        public static string RemoteDocument_Error_Title_Failed_to_change_password
        {
            get { return ResourceManager.GetString("RemoteDocument_Error_Title_Failed_to_change_password", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Failed to change title
        /// </summary>
        public static string RemoteDocument_Error_Title_Failed_to_change_title
        {
            get { return ResourceManager.GetString("RemoteDocument_Error_Title_Failed_to_change_title", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to This document is protected. Enter its password:
        /// </summary>
        public static string RemoteDocument_Password_Message_Enter_the_document_password
        {
            get { return ResourceManager.GetString("RemoteDocument_Password_Message_Enter_the_document_password", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Connecting
        /// </summary>
        public static string RemoteDocument_Status_Connecting
        {
            get { return ResourceManager.GetString("RemoteDocument_Status_Connecting", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Disconnected
        /// </summary>
        public static string RemoteDocument_Status_Disconnected
        {
            get { return ResourceManager.GetString("RemoteDocument_Status_Disconnected", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Reconnecting, {0} change(s) waiting
        /// </summary>
        public static string RemoteDocument_Status_Reconnecting__0__changes_waiting
        {
            get { return ResourceManager.GetString("RemoteDocument_Status_Reconnecting__0__changes_waiting", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Saved online
        /// </summary>
        public static string RemoteDocument_Status_Saved_online
        {
            get { return ResourceManager.GetString("RemoteDocument_Status_Saved_online", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Uploading {0} change(s)
        /// </summary>
        public static string RemoteDocument_Status_Uploading__0__changes
        {
            get { return ResourceManager.GetString("RemoteDocument_Status_Uploading__0__changes", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to We received {0} changes that could not be read. Details are in the log file {1}.
        /// </summary>
        public static string RemoteDocument_Warning_Message_We_received_
        {
            get { return ResourceManager.GetString("RemoteDocument_Warning_Message_We_received_", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Document warning
        /// </summary>
        public static string RemoteDocument_Warning_Title_Document_warning
        {
            get { return ResourceManager.GetString("RemoteDocument_Warning_Title_Document_warning", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Copy
        /// </summary>
        public static string SelectionContextMenu_Copy
        {
            get { return ResourceManager.GetString("SelectionContextMenu_Copy", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Cut
        /// </summary>
        public static string SelectionContextMenu_Cut
        {
            get { return ResourceManager.GetString("SelectionContextMenu_Cut", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Delete
        /// </summary>
        public static string SelectionContextMenu_Delete
        {
            get { return ResourceManager.GetString("SelectionContextMenu_Delete", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Duplicate
        /// </summary>
        public static string SelectionContextMenu_Duplicate
        {
            get { return ResourceManager.GetString("SelectionContextMenu_Duplicate", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Edit
        /// </summary>
        public static string SelectionContextMenu_Edit
        {
            get { return ResourceManager.GetString("SelectionContextMenu_Edit", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Edit Link
        /// </summary>
        public static string SelectionContextMenu_Edit_Link
        {
            get { return ResourceManager.GetString("SelectionContextMenu_Edit_Link", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Enter the link address:
        /// </summary>
        public static string SelectionContextMenu_Edit_Link_MessageBox_Text
        {
            get { return ResourceManager.GetString("SelectionContextMenu_Edit_Link_MessageBox_Text", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Export
        /// </summary>
        public static string SelectionContextMenu_Export
        {
            get { return ResourceManager.GetString("SelectionContextMenu_Export", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Group
        /// </summary>
        public static string SelectionContextMenu_Group
        {
            get { return ResourceManager.GetString("SelectionContextMenu_Group", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Pack
        /// </summary>
        public static string SelectionContextMenu_Pack
        {
            get { return ResourceManager.GetString("SelectionContextMenu_Pack", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Print
        /// </summary>
        public static string SelectionContextMenu_Print
        {
            get { return ResourceManager.GetString("SelectionContextMenu_Print", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Stop Live Update
        /// </summary>
        public static string SelectionContextMenu_Stop_Live_Update
        {
            get { return ResourceManager.GetString("SelectionContextMenu_Stop_Live_Update", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to To background
        /// </summary>
        public static string SelectionContextMenu_ToBackground
        {
            get { return ResourceManager.GetString("SelectionContextMenu_ToBackground", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to To landmark
        /// </summary>
        public static string SelectionContextMenu_ToLandmark
        {
            get { return ResourceManager.GetString("SelectionContextMenu_ToLandmark", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to To mind map
        /// </summary>
        public static string SelectionContextMenu_ToMindMap
        {
            get { return ResourceManager.GetString("SelectionContextMenu_ToMindMap", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to To normal
        /// </summary>
        public static string SelectionContextMenu_ToNormal
        {
            get { return ResourceManager.GetString("SelectionContextMenu_ToNormal", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to To text
        /// </summary>
        public static string SelectionContextMenu_ToText
        {
            get { return ResourceManager.GetString("SelectionContextMenu_ToText", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Break Up Group
        /// </summary>
        public static string SelectionContextMenu_ToolTip_Break_Up_Group
        {
            get { return ResourceManager.GetString("SelectionContextMenu_ToolTip_Break_Up_Group", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Change To Normal Note
        /// </summary>
        public static string SelectionContextMenu_ToolTip_Change_To_Normal_Note
        {
            get { return ResourceManager.GetString("SelectionContextMenu_ToolTip_Change_To_Normal_Note", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Edit Selection
        /// </summary>
        public static string SelectionContextMenu_ToolTip_Edit_Selection
        {
            get { return ResourceManager.GetString("SelectionContextMenu_ToolTip_Edit_Selection", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Export Selection
        /// </summary>
        public static string SelectionContextMenu_ToolTip_Export_Selection
        {
            get { return ResourceManager.GetString("SelectionContextMenu_ToolTip_Export_Selection", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Group Selection
        /// </summary>
        public static string SelectionContextMenu_ToolTip_Group_Selection
        {
            get { return ResourceManager.GetString("SelectionContextMenu_ToolTip_Group_Selection", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Make Landmark
        /// </summary>
        public static string SelectionContextMenu_ToolTip_Make_Landmark
        {
            get { return ResourceManager.GetString("SelectionContextMenu_ToolTip_Make_Landmark", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Make Mindmap Node
        /// </summary>
        public static string SelectionContextMenu_ToolTip_Make_Mindmap_Node
        {
            get { return ResourceManager.GetString("SelectionContextMenu_ToolTip_Make_Mindmap_Node", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Pack Group
        /// </summary>
        public static string SelectionContextMenu_ToolTip_Pack_Group
        {
            get { return ResourceManager.GetString("SelectionContextMenu_ToolTip_Pack_Group", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Print Selection
        /// </summary>
        public static string SelectionContextMenu_ToolTip_Print_Selection
        {
            get { return ResourceManager.GetString("SelectionContextMenu_ToolTip_Print_Selection", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Remove from Group
        /// </summary>
        public static string SelectionContextMenu_ToolTip_Remove_from_Group
        {
            get { return ResourceManager.GetString("SelectionContextMenu_ToolTip_Remove_from_Group", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Stop Live Update
        /// </summary>
        public static string SelectionContextMenu_ToolTip_Stop_Live_Update
        {
            get { return ResourceManager.GetString("SelectionContextMenu_ToolTip_Stop_Live_Update", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Unpack Group
        /// </summary>
        public static string SelectionContextMenu_ToolTip_Unpack_Group
        {
            get { return ResourceManager.GetString("SelectionContextMenu_ToolTip_Unpack_Group", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Use the color of the group
        /// </summary>
        public static string SelectionContextMenu_ToolTip_Use_the_color_of_the_group
        {
            get { return ResourceManager.GetString("SelectionContextMenu_ToolTip_Use_the_color_of_the_group", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Ungroup
        /// </summary>
        public static string SelectionContextMenu_Ungroup
        {
            get { return ResourceManager.GetString("SelectionContextMenu_Ungroup", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Unpack
        /// </summary>
        public static string SelectionContextMenu_Unpack
        {
            get { return ResourceManager.GetString("SelectionContextMenu_Unpack", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Use Group Color
        /// </summary>
        public static string SelectionContextMenu_Use_Group_Color
        {
            get { return ResourceManager.GetString("SelectionContextMenu_Use_Group_Color", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Guests cannot share documents. Please sign in.
        /// </summary>
        public static string Share_Error_Message_Guest
        {
            get { return ResourceManager.GetString("Share_Error_Message_Guest", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Your licence has expired. Please renew it to share documents.
        /// </summary>
        public static string Share_Error_Message_Invalid_License_Expired
        {
            get { return ResourceManager.GetString("Share_Error_Message_Invalid_License_Expired", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to New documents must be protected with a password that meets the complexity requirements.
        /// </summary>
        public static string Share_Error_Message_New_documents_must_be_protected_with_a_password_that_
        {
            get { return ResourceManager.GetString("Share_Error_Message_New_documents_must_be_protected_with_a_password_that_", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Sharing the document failed. Show more information?
        /// </summary>
        public static string Share_Error_Message_Sharing_the_document_failed_more
        {
            get { return ResourceManager.GetString("Share_Error_Message_Sharing_the_document_failed_more", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to The application cannot connect to the server.
        /// </summary>
        public static string Share_Error_Message_The_application_cannot_connect_to_the_server
        {
            get { return ResourceManager.GetString("Share_Error_Message_The_application_cannot_connect_to_the_server", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to The supplied document password does not meet complexity requirements.
        /// </summary>
        public static string Share_Error_Message_The_supplied_document_password_does_not_meet_complexity_requirements
        {
            get { return ResourceManager.GetString("Share_Error_Message_The_supplied_document_password_does_not_meet_complexity_requirements", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Failed to share document
        /// </summary>
        public static string Share_Error_Title_Failed_to_share_document
        {
            get { return ResourceManager.GetString("Share_Error_Title_Failed_to_share_document", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Upgrade required to share document
        /// </summary>
        public static string Share_Error_Title_Upgrade_required_to_share_document
        {
            get { return ResourceManager.GetString("Share_Error_Title_Upgrade_required_to_share_document", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Password (optional)
        /// </summary>
        public static string ShareContent_Label_Password_optional
        {
            get { return ResourceManager.GetString("ShareContent_Label_Password_optional", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Title
        /// </summary>
        public static string ShareContent_Label_Title
        {
            get { return ResourceManager.GetString("ShareContent_Label_Title", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Activating...
        /// </summary>
        public static string SplashScreen_Message_Activating___
        {
            get { return ResourceManager.GetString("SplashScreen_Message_Activating___", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Insights
        /// </summary>
        public static string WorkspaceContent_Button_Content_Insights
        {
            get { return ResourceManager.GetString("WorkspaceContent_Button_Content_Insights", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Workspace template
        /// </summary>
        public static string WorkspaceContent_Button_Content_Workspace_Template
        {
            get { return ResourceManager.GetString("WorkspaceContent_Button_Content_Workspace_Template", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Emoji
        /// </summary>
        public static string WorkspaceContent_Insights_Button_Emoji
        {
            get { return ResourceManager.GetString("WorkspaceContent_Insights_Button_Emoji", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Links
        /// </summary>
        public static string WorkspaceContent_Insights_Button_Links
        {
            get { return ResourceManager.GetString("WorkspaceContent_Insights_Button_Links", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Text
        /// </summary>
        public static string WorkspaceContent_Insights_Button_Text
        {
            get { return ResourceManager.GetString("WorkspaceContent_Insights_Button_Text", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Copying...
        /// </summary>
        public static string FeedbackMessages_Copy
        {
            get { return ResourceManager.GetString("FeedbackMessages_Copy", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Still copying...
        /// </summary>
        public static string FeedbackMessages_CopyBridging
        {
            get { return ResourceManager.GetString("FeedbackMessages_CopyBridging", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Cutting...
        /// </summary>
        public static string FeedbackMessages_Cut
        {
            get { return ResourceManager.GetString("FeedbackMessages_Cut", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Still cutting...
        /// </summary>
        public static string FeedbackMessages_CutBridging
        {
            get { return ResourceManager.GetString("FeedbackMessages_CutBridging", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Adding the dropped items...
        /// </summary>
        public static string FeedbackMessages_Drop
        {
            get { return ResourceManager.GetString("FeedbackMessages_Drop", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Still adding the dropped items...
        /// </summary>
        public static string FeedbackMessages_DropBridging
        {
            get { return ResourceManager.GetString("FeedbackMessages_DropBridging", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Exporting...
        /// </summary>
        public static string FeedbackMessages_Exporting
        {
            get { return ResourceManager.GetString("FeedbackMessages_Exporting", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Filtering pages...
        /// </summary>
        public static string FeedbackMessages_FilteringPages
        {
            get { return ResourceManager.GetString("FeedbackMessages_FilteringPages", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to This may take a moment...
        /// </summary>
        public static string FeedbackMessages_GeneralBridging1
        {
            get { return ResourceManager.GetString("FeedbackMessages_GeneralBridging1", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Almost done...
        /// </summary>
        public static string FeedbackMessages_GeneralBridging2
        {
            get { return ResourceManager.GetString("FeedbackMessages_GeneralBridging2", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Grouping...
        /// </summary>
        public static string FeedbackMessages_Grouping
        {
            get { return ResourceManager.GetString("FeedbackMessages_Grouping", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Waiting for the dialog to close...
        /// </summary>
        public static string FeedbackMessages_ModalDialog
        {
            get { return ResourceManager.GetString("FeedbackMessages_ModalDialog", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Redoing %d changes...
        /// </summary>
        public static string FeedbackMessages_Redo
        {
            get { return ResourceManager.GetString("FeedbackMessages_Redo", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Undoing %d changes...
        /// </summary>
        public static string FeedbackMessages_Undo
        {
            get { return ResourceManager.GetString("FeedbackMessages_Undo", resourceCulture); }
        }
    

        /// <summary>
        ///   Looks up a localized string similar to Update
        /// </summary>
        public static string Update_Button_Update
        {
            get { return ResourceManager.GetString("Update_Button_Update", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Install
        /// </summary>
        public static string Update_Button_Install
        {
            get { return ResourceManager.GetString("Update_Button_Install", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Later
        /// </summary>
        public static string Update_Button_Later
        {
            get { return ResourceManager.GetString("Update_Button_Later", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to The update could not be downloaded.
        /// </summary>
        public static string Update_Download_failed
        {
            get { return ResourceManager.GetString("Update_Download_failed", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to The update could not be installed.
        /// </summary>
        public static string Update_Install_failed
        {
            get { return ResourceManager.GetString("Update_Install_failed", resourceCulture); }
        }
    }
}
