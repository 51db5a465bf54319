/*
 * Implements the tool's verb actions, each returning an ExitCodes value that Main uses as the
 * process exit code. The license verbs look up a license project through GalroTixLicense, either
 * by name or by serial number. Activate and deactivate then contact the activation server through
 * that project and translate its LPStatusEXE410 result into an exit code. List and View stay
 * local: they print license files and modules or open the license dialog.
 */
using System;
using System.Linq;
using System.Text;

namespace we.LicenseTool
{
   using LicProtector;

   using Licensing;

   /// <summary>
   /// Contains all methods that are actions of the LicenseTool (having a verb)
   /// </summary>
   partial class Program
   {
      public static ExitCodes Version()
      {
         Console.WriteLine("3.9.388");

         return ExitCodes.Success;
      }

      public static ExitCodes Default()
      {
         Console.WriteLine("use --help argument to print usage");

         return ExitCodes.Success;
      }

      public static ExitCodes View(ViewOptions options)
      {
         // The name may be null because the view option is not required. A failed lookup returns
         // null, and the user is pointed to the list verb.
         var lic = GalroTixLicense.FindLicenseByName(options.License);

         if (lic != null)
         {
            lic.OpenLicenseDialog();

            return ExitCodes.Success;
         }

         Console.WriteLine("Could not find license for '" + options.License + "'. Please use 'list' argument to show available licenses.");
         return ExitCodes.InvalidArguments;
      }

      public static ExitCodes CheckSerial(CheckSerialOptions options)
      {
         // The lookup returns a pair of the license project and the module name. A null pair and
         // an empty module name both mean the serial matched no module, and both give the same
         // exit code.
         var validLicense = GalroTixLicense.FindLicenseForSerialNumber(options.SerialNumber);

         if (validLicense == null)
         {
            return ExitCodes.CannotFindFileOrModuleForSerial;
         }

         if (string.IsNullOrEmpty(validLicense.Item2))
         {
            return ExitCodes.CannotFindFileOrModuleForSerial;
         }

         // Success here only means the serial matched a module; nothing is activated.
         var stringBuilder = new StringBuilder();
         stringBuilder.AppendLine("this serial number is for: ");
         stringBuilder.AppendFormat("license: {0}\n", validLicense.Item1.Name);
         stringBuilder.AppendFormat("module: {0}\n", validLicense.Item2);

         Console.WriteLine(stringBuilder.ToString());

         return ExitCodes.Success;
      }

      public static ExitCodes Activate(ActivateOptions options)
      {
         // The same lookup as CheckSerial runs first, so a serial that matches no module fails
         // before any server call.
         var validLicense = GalroTixLicense.FindLicenseForSerialNumber(options.SerialNumber);

         if (validLicense == null)
         {
            return ExitCodes.CannotFindFileOrModuleForSerial;
         }

         if (string.IsNullOrEmpty(validLicense.Item2))
         {
            return ExitCodes.CannotFindFileOrModuleForSerial;
         }

         var stringBuilder = new StringBuilder();
         stringBuilder.AppendFormat("license: {0}\n", validLicense.Item1.Name);
         stringBuilder.AppendFormat("module: {0}\n", validLicense.Item2);

         Console.WriteLine(stringBuilder.ToString());

         Console.WriteLine("");

         Console.WriteLine("Connecting to activation server for online activation ...");
         // The module comes from the serial lookup, and the customer name and email are the values
         // ActivateOptions.Check already accepted.
         var result = validLicense.Item1.ActivateLicenseNoGui(validLicense.Item2, options.SerialNumber, options.CustomerName, options.CustomerEmail);

         // Several library statuses collapse into one exit code, so the exact cause is only
         // visible for unlisted statuses, which are printed before returning UnknownError.
         switch (result)
         {
            case LPStatusEXE410.lpLicencePassed:
               return ExitCodes.Success;

            case LPStatusEXE410.lpInvalidLicFile:
               return ExitCodes.CannotOpenFile;

            case LPStatusEXE410.lpWebserviceError:
               return ExitCodes.ConnectionFailed;

            // serial numbers used too often:
            // get a new serial for the module and activate with according new serial
            case LPStatusEXE410.lpTooManyModuleUser:
            case LPStatusEXE410.lpKeyAlreadyUsed:
            case LPStatusEXE410.lpInsufficientLicence:
               return ExitCodes.MaximumUsageExceeded;

            case LPStatusEXE410.lpInvalidInstCode:
            case LPStatusEXE410.lpLicTampered:
               return ExitCodes.CopyProtectionError;

            default:
               Console.WriteLine("Unhandled error: " + result);
               return ExitCodes.UnknownError;
         }
      }

      /// <summary>
      /// deactivate license
      /// </summary>
      public static ExitCodes Deactivate(DeactivateOptions options)
      {
         var license = GalroTixLicense.FindLicenseByName(options.License);

         if (license == null)
         {
            return ExitCodes.CannotFindFileOrModuleForSerial;
         }

         // Without a module argument, the first key in AvailableModules' enumeration order is
         // written back into the options. A license with no modules cannot be deactivated and
         // gives UnsupportedLicenseFile.
         if (string.IsNullOrEmpty(options.Module))
         {
            if (license.AvailableModules.Count > 0)
            {
               options.Module = license.AvailableModules.First().Key;
            }
            else
            {
               return ExitCodes.UnsupportedLicenseFile;
            }
         }

         // A module named on the command line must be one of the license's keys, compared with the
         // dictionary's own key comparison.
         if (!license.AvailableModules.ContainsKey(options.Module))
         {
            return ExitCodes.ModuleDoesNotExist;
         }

         var stringBuilder = new StringBuilder();
         stringBuilder.AppendFormat("license: {0}\n", license.Name);
         stringBuilder.AppendFormat("module: {0}\n", options.Module);

         Console.WriteLine(stringBuilder.ToString());

         Console.WriteLine("");

         Console.WriteLine("Connecting to activation server for deactivation ...");
         string deactivatedModuleSnr;
         // The out parameter receives the serial number released by the deactivated module, and it
         // is printed only on success.
         var result = license.DeactivateLicenseNoGui(options.Module, out deactivatedModuleSnr);

         switch (result)
         {
            case LPStatusEXE410.lpLicencePassed:
               Console.WriteLine("serial number of deactivated module: " + deactivatedModuleSnr);
               return ExitCodes.Success;

            case LPStatusEXE410.lpInvalidLicFile:
               return ExitCodes.CannotOpenFile;

            case LPStatusEXE410.lpWebserviceError:
               return ExitCodes.ConnectionFailed;

            // serial numbers used too often:
            // get a new serial for the module and activate with according new serial
            case LPStatusEXE410.lpTooManyModuleUser:
            case LPStatusEXE410.lpKeyAlreadyUsed:
            case LPStatusEXE410.lpInsufficientLicence:
               return ExitCodes.MaximumUsageExceeded;

            // Unlike Activate, deactivation maps lpEntryNotFound to its own code,
            // ModuleWasNotActivated.
            case LPStatusEXE410.lpEntryNotFound:
               return ExitCodes.ModuleWasNotActivated;

            case LPStatusEXE410.lpInvalidInstCode:
            case LPStatusEXE410.lpLicTampered:
               return ExitCodes.CopyProtectionError;

            default:
               Console.WriteLine("Unknown error: " + result);
               return ExitCodes.UnknownError;
         }
      }

      public static ExitCodes List()
      {
         var stringBuilder = new StringBuilder();

         foreach (var license in GalroTixLicense.LicenseProjects)
         {
            // Initialize runs on every project before its LicenseFile and AvailableModules are
            // read.
            license.Initialize();

            stringBuilder.Append("\n");
            stringBuilder.AppendLine(license.Name);
            stringBuilder.Append("\n");

            var path = license.LicenseFile;
            stringBuilder.Append("   License file:      ");
            if (!string.IsNullOrWhiteSpace(path))
            {
               stringBuilder.Append(path);
            }
            else
            {
               stringBuilder.Append("license file not found!");
            }

            stringBuilder.Append("\n");

            // Modules are listed only when a license file path was found; otherwise only the
            // not-found note is shown.
            if (!string.IsNullOrWhiteSpace(path))
            {
               stringBuilder.Append("   Available modules: ");

               stringBuilder.Append(string.Join(", ", license.AvailableModules.Keys));

               stringBuilder.Append("\n");
            }

            stringBuilder.Append("\n");
         }

         Console.WriteLine(stringBuilder.ToString());

         return ExitCodes.Success;
      }
   }
}
