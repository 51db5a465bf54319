/*
 * Holds the check verb's application argument and turns the user's text into a
 * GalroTixApplications value. Main reads InternalApplicationName only after Check returns true,
 * because only a successful match assigns it. Until then it keeps the enum's default value.
 */
using System;
using Licensing;

namespace we.LicenseTool
{
   using CommandLine;


   class CheckOptions
   {
      [Option('a', "application", Required = false, HelpText = "the application to check")]
      public string Application { get; set; }

      internal GalroTixApplications InternalApplicationName { get; private set; }
      public bool Check()
      {
         // The parser does not require the option, so a missing or blank value is rejected here
         // instead.
         if (string.IsNullOrWhiteSpace(this.Application))
         {
            Console.WriteLine("Invalid argument application: cannot be empty. Valid values are: qualadex, pinboard, paper, capture or core");
            return false;
         }

         // The text is lowercased first and several aliases map to one application, so "Flow",
         // "pinboard" and "BRAINSTORM" all give Brainstorm.
         switch (this.Application.ToLowerInvariant())
         {
            case "qualadex":
            case "sketch":
               this.InternalApplicationName = GalroTixApplications.Sketch;
               return true;
            case "pinboard":
            case "brainstorm":
            case "flow":
               this.InternalApplicationName = GalroTixApplications.Brainstorm;
               return true;
            case "paper":
            case "write":
               this.InternalApplicationName = GalroTixApplications.Write;
               return true;
            case "core":
            case "central":
               this.InternalApplicationName = GalroTixApplications.Core;
               return true;
            case "capture":
               this.InternalApplicationName = GalroTixApplications.Capture;
               return true;
            default:
               // Unknown names are echoed back as typed and give false, so Main returns
               // InvalidArguments.
               Console.WriteLine($"Invalid argument application: {this.Application} is not known. Valid values are: sketch, flow, paper, capture or central");
               return false;
         }
      }
   }
}
