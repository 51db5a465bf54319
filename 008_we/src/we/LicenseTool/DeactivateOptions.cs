/*
 * Options for the deactivate verb; when Module is empty, Deactivate uses the license's first
 * available module.
 */
namespace we.LicenseTool
{
   using CommandLine;

   class DeactivateOptions
   {
      [Option('l', "license", Required = true, HelpText = "license to view")]
      public string License { get; set; }
      

      [Option('m', "module", Required = false, HelpText = "Module to activate")]
      public string Module { get; set; }
   }
}
