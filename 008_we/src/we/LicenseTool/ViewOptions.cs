/*
 * Options for the view verb; the license name is optional but must match a known license.
 */
namespace we.LicenseTool
{
   using CommandLine;

   class ViewOptions
   {
      [Option('l', "license", Required = false, HelpText = "license to view")]
      public string License { get; set; }
   }
}
