/*
 * Maps exit codes to the readable text that Main prints after "Result: ". A code missing from this
 * dictionary is printed by its enum name instead. The field is a public static dictionary shared
 * by the whole process.
 */
namespace we.LicenseTool
{
   using System.Collections.Generic;

   public class StringMap
   {
      /// <summary>
      /// Each ExitCodes value may appear only once, because a duplicate key makes the collection
      /// initializer throw when the type is first initialized.
      /// </summary>
      public static Dictionary<ExitCodes, string> ExitCodeMap = new Dictionary<ExitCodes, string> 
      {
         {ExitCodes.Success, "Success"},
         {ExitCodes.ModuleDoesNotExist, "Module does not exist"},
         {ExitCodes.CannotOpenFile, "Cannot open license file"},
         {ExitCodes.CannotFindFileOrModuleForSerial, "Cannot find license file or module for this serial number"},
         {ExitCodes.UnsupportedLicenseFile, "Unsupported license. See verb 'list' for supported licenses."},
         {ExitCodes.InvalidSerialNumber, "Invalid serial number"},
         {ExitCodes.CopyProtectionError, "Copy protection error"},
         {ExitCodes.ConnectionFailed, "Connection to activation server failed"},
         {ExitCodes.MaximumUsageExceeded, "Maximum number of activations for this serial number has exceeded."},
         {ExitCodes.ModuleWasNotActivated, "Module is not activated"},
         {ExitCodes.UnknownError, "An unkown error occured"},
         {ExitCodes.InvalidArguments, "Invalid arguments"}, 
         {ExitCodes.AppIsInTrialMode, "Application is not activated but running in trial mode"},
         {ExitCodes.AppIsNotActivated, "Application is not activated and cannot be started"},

      };
   }
}
