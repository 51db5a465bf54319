/*
 * Implements the check verb. It asks GalroTixLicense whether the chosen application may run and
 * turns the answer into status lines and an exit code. A zero status means the application can
 * run, and a demo license then reports trial mode rather than activation.
 */
using System;
using Licensing;

namespace we.LicenseTool
{
   partial class Program
   {
      private static ExitCodes Check(CheckOptions invokedVerbInstance)
      {
         var status = GalroTixLicense.CheckLicense(invokedVerbInstance.InternalApplicationName, true);

         // Only a status of 0 counts as runnable; any other value is reported as not activated.
         if (status == 0)
         {
            // can run
            if (GalroTixLicense.GetIsDemo(invokedVerbInstance.InternalApplicationName))
            {
               Console.WriteLine($"Status:      galrotix {invokedVerbInstance.Application} is NOT ACTIVATED but able to run in trial mode.");
               return ExitCodes.AppIsInTrialMode;
            }

            Console.WriteLine($"Status:      galrotix {invokedVerbInstance.Application} is activated.");
            Console.WriteLine($"Licensed to: {GalroTixLicense.GetMainCustomerName(invokedVerbInstance.InternalApplicationName)} <{GalroTixLicense.GetMainCustomerEmail(invokedVerbInstance.InternalApplicationName)}>");

            // GetLicenseProject is called twice and may return null, in which case the name and
            // module print as empty text.
            Console.WriteLine($"License:     {GalroTixLicense.GetLicenseProject(invokedVerbInstance.InternalApplicationName)?.Name} {GalroTixLicense.GetLicenseProject(invokedVerbInstance.InternalApplicationName)?.ActivatedMainModule}");

            return ExitCodes.Success;
         }

         Console.WriteLine($"Status:      galrotix {invokedVerbInstance.Application} is NOT ACTIVATED.");

         return ExitCodes.ModuleWasNotActivated;
      }
   }
}
