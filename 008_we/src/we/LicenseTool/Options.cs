/*
 * Registers every verb of the tool with the CommandLine parser. Each VerbOption property names a
 * verb and the class its arguments bind to, and Main receives the chosen verb's instance in its
 * parse callback. The two help methods build the usage text, either for one named verb or for the
 * whole tool.
 */
namespace we.LicenseTool
{
   using CommandLine;
   using CommandLine.Text;

   class Options
   {
      [VerbOption("activate", HelpText = "Activate a license ...")]
      public ActivateOptions ActivateVerb { get; set; }

      [VerbOption("checkserial", HelpText = "Check a serial number ...")]
      public CheckSerialOptions CheckSerialVerb { get; set; }

      [VerbOption("deactivate", HelpText = "Deactivate a license ...")]
      public DeactivateOptions DeactivateVerb { get; set; }

      [VerbOption("view", HelpText = "Open license viewer")]
      public ViewOptions ViewVerb { get; set; }

      [VerbOption("list", HelpText = "Print list of all available products, license files and modules")]
      public EmptyOptions ListVerb { get; set; }

      [VerbOption("check", HelpText = "Checks if an application has been licensed to run")]
      public CheckOptions CheckVerb { get; set; }

      [VerbOption("version", HelpText = "Print version")]
      public EmptyOptions VersionVerb { get; set; }

      [HelpVerbOption]
      public string GetUsage(string verb)
      {
         //GetUsage must be in same class as register verbs
         if (verb != null)
         {
            // For a named verb the help is built from that verb's own options. A null verb falls
            // back to the general usage below.
            var help = HelpText.AutoBuild(this, verb);
            help.AddPreOptionsLine($"Usage: LicenseTool {verb} [verb options]");
            return help;
         }

         return GetUsage();
      }

      [HelpOption]
      public string GetUsage()
      {

         // AddOptions on this class lists the verb properties, which are written without dashes,
         // so dash prefixes are switched off.
         var help = new HelpText
         {
            Heading = new HeadingInfo("galrotix License Tool", "3.9.388-7d49ac429-master"),
            Copyright = CopyrightInfo.Default,
            AdditionalNewLineAfterOption = true,
            AddDashesToOption = false
         };
         help.AddPreOptionsLine("Usage: LicenseTool <verb> [verb options]");
         help.AddOptions(this);

         return help;
      }
   }
}
