/*
 * Runs the LicenseTool assembly as a child process of the current executable and checks each
 * verb's output text and exit code. Both output streams are captured together. LicenseFiles puts
 * dummy .lic files into the machine-wide licence folder for one test and removes them afterwards.
 * The option classes' Check methods are also called directly in this process, to test alias
 * mapping and input validation without starting a process.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Licensing;
using we.LicenseTool;
using Xunit;

namespace Tests.LicenseTool
{
   /// <summary>
   /// The LicenseTool's verbs, run as a user runs them (a child process under the same runtime), on the
   /// LicProtector stand-in that refuses every licence.
   /// </summary>
   public class LicenseToolTests
   {
      /// <summary>
      /// Puts the tool's assembly path first and wraps every argument in double quotes before
      /// joining with spaces. This keeps a value such as "galrotix qualadex" one argument.
      /// </summary>
      static (int ExitCode, string Output) Run(params string[] args)
      {
         var exe = typeof(Program).Assembly.Location;
         var start = new ProcessStartInfo(Process.GetCurrentProcess().MainModule.FileName,
            string.Join(" ", new[] { exe }.Concat(args).Select(a => "\"" + a + "\"")))
         {
            UseShellExecute = false,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            RedirectStandardInput = true
         };
         // Mono writes the Licensing trace to the error stream.
         start.EnvironmentVariables["MONO_TRACE_LISTENER"] = "Console.Error";
         using (var process = Process.Start(start))
         {
            // With input closed, any read for a key press gets end of input at once instead of
            // waiting.
            process.StandardInput.Close();
            // Standard error is read asynchronously while standard output is read to its end, so
            // neither pipe can fill and stall the child.
            var error = process.StandardError.ReadToEndAsync();
            var output = process.StandardOutput.ReadToEnd();
            // A run longer than 30 seconds fails the test instead of hanging it.
            Assert.True(process.WaitForExit(30000));
            // Error text is appended after all standard output, so assertions search both,
            // including the Licensing trace.
            return (process.ExitCode, output + error.Result);
         }
      }

      /// <summary>
      /// This folder is shared by every run on the machine, which is why the constructor clears
      /// this class's file names first.
      /// </summary>
      static readonly string LicenseFolder = Path.Combine(
         Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "galrotix", "LicenseFiles");

      /// <summary>Removes copies of the test's files that a killed run left in the licence folder.</summary>
      public LicenseToolTests() => new LicenseFiles("display.lic|sketch.lic|wall.lic").Dispose();

      /// <summary>Puts files that are no licence into the licence folder, and removes them and the folder if it made it.</summary>
      sealed class LicenseFiles : IDisposable
      {
         /// <summary>
         /// A field initializer runs before the constructor body, so this records whether the
         /// folder existed before CreateDirectory below creates it.
         /// </summary>
         readonly bool _madeFolder = !Directory.Exists(LicenseFolder);
         readonly string[] _files;

         public LicenseFiles(string names)
         {
            Directory.CreateDirectory(LicenseFolder);
            // "display.lic|wall.lic" gives two full paths in the licence folder, and empty names
            // are dropped.
            _files = names.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries).Select(n => Path.Combine(LicenseFolder, n)).ToArray();
            foreach (var file in _files)
               File.WriteAllText(file, "not a licence");
         }

         /// <summary>
         /// File.Delete does not fail on a file that is already gone. The non-recursive
         /// Directory.Delete throws if other files remain in a folder this instance created.
         /// </summary>
         public void Dispose()
         {
            foreach (var file in _files)
               File.Delete(file);
            if (_madeFolder)
               Directory.Delete(LicenseFolder);
         }
      }

      /// <summary>
      /// An InlineData row holds one string, so the arguments are separated by '|' and "" means no
      /// arguments at all. The expected text uses \n line breaks and is matched as a substring.
      /// </summary>
      [Theory]
      [InlineData("", 1, "use --help argument to print usage")]
      [InlineData("unknown", 1, "use --help argument to print usage")]
      [InlineData("help", 0, "Print list of all available products, license files and modules")]
      [InlineData("help|activate", 0, "Usage: LicenseTool activate [verb options]")]
      [InlineData("version", 0, "3.9.388")]
      [InlineData("list", 0, "galrotix qualadex\n\n   License file:      license file not found!")]
      [InlineData("check|-a|flow", 9, "galrotix flow is NOT ACTIVATED.\nResult: Module is not activated")]
      [InlineData("check|--application=unknown", 11, "unknown is not known")]
      [InlineData("checkserial|-s|SKETCH-0001", 3, "Result: Cannot find license file or module for this serial number")]
      [InlineData("activate|-s|SKETCH-0001|-n|Customer|-e|customer@example.com", 3, "Result: Cannot find license file or module for this serial number")]
      [InlineData("deactivate|-l|galrotix qualadex", 3, "Result: Cannot find license file or module for this serial number")]
      [InlineData("view|-l|galrotix qualadex", 11, "Please use 'list' argument to show available licenses.\nResult: Invalid arguments")]
      public void Verb_PrintsItsResultAndExitsWithItsCode(string args, int exitCode, string output)
      {
         var result = Run(args.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries));

         // Carriage returns are removed so that Windows line endings still match the \n in the
         // expected text.
         Assert.Contains(output, result.Output.Replace("\r", ""));
         Assert.Equal(exitCode, result.ExitCode);
         // No verb may end by waiting for a key.
         Assert.DoesNotContain("Press any key", result.Output);
      }

      [Fact]
      public void Verbs_OnARefusedLicenseFile_ListItWithoutModulesAndActivateNothing()
      {
         // A single refused file: list shows its path with an empty module list. deactivate fails
         // with or without a module name, checkserial still finds nothing (3), and view succeeds.
         using (new LicenseFiles("sketch.lic"))
         {
            var list = Run("list");
            Assert.Contains($"galrotix qualadex\n\n   License file:      {Path.Combine(LicenseFolder, "sketch.lic")}\n   Available modules: \n", list.Output);
            Assert.Equal((int)ExitCodes.UnsupportedLicenseFile, Run("deactivate", "-l", "galrotix qualadex").ExitCode);
            Assert.Equal((int)ExitCodes.ModuleDoesNotExist, Run("deactivate", "-l", "galrotix qualadex", "-m", "SKETCH").ExitCode);
            Assert.Equal(3, Run("checkserial", "-s", "SKETCH-0001").ExitCode);
            Assert.Equal(0, Run("view", "-l", "galrotix qualadex").ExitCode);
         }
      }

      /// <summary>
      /// "Sketch" and "FLOW" map the same as their lower-case forms, so the alias lookup ignores
      /// case.
      /// </summary>
      [Theory]
      [InlineData("qualadex", GalroTixApplications.Sketch)]
      [InlineData("Sketch", GalroTixApplications.Sketch)]
      [InlineData("pinboard", GalroTixApplications.Brainstorm)]
      [InlineData("brainstorm", GalroTixApplications.Brainstorm)]
      [InlineData("FLOW", GalroTixApplications.Brainstorm)]
      [InlineData("paper", GalroTixApplications.Write)]
      [InlineData("write", GalroTixApplications.Write)]
      [InlineData("core", GalroTixApplications.Core)]
      [InlineData("central", GalroTixApplications.Core)]
      [InlineData("capture", GalroTixApplications.Capture)]
      public void CheckOptions_MapsEachAliasToItsApplication(string alias, GalroTixApplications application)
      {
         // Check both validates the alias and sets InternalApplicationName, so it must run before
         // that property is read.
         var options = new CheckOptions { Application = alias };

         Assert.True(options.Check());
         Assert.Equal(application, options.InternalApplicationName);
      }

      [Theory]
      [InlineData(null)]
      [InlineData(" ")]
      public void CheckOptions_RefusesAnEmptyApplication(string application)
      {
         // null and whitespace-only values are refused alike.
         Assert.False(new CheckOptions { Application = application }.Check());
      }

      /// <summary>
      /// A whitespace name, an empty email, an address without '@' and a display-name form are each
      /// refused.
      /// </summary>
      [Theory]
      [InlineData("Customer", "customer@example.com", true)]
      [InlineData(" ", "customer@example.com", false)]
      [InlineData("Customer", "", false)]
      [InlineData("Customer", "customer", false)]
      [InlineData("Customer", "Customer <customer@example.com>", false)]
      public void ActivateOptions_Check_NeedsANameAndAPlainEmailAddress(string name, string email, bool valid)
      {
         var options = new ActivateOptions { SerialNumber = "SKETCH-0001", CustomerName = name, CustomerEmail = email };

         Assert.Equal(valid, options.Check());
      }

      /// <summary>
      /// GalroTixLicense.CheckLicense (through the check verb, since the Licensing code needs an entry assembly,
      /// which the test runner's AppDomain lacks): the first project that handles the application and finds its file decides
      /// (seen in the Licensing trace); the refusing stand-in licenses nothing.
      /// </summary>
      [Theory]
      [InlineData("sketch.lic", "qualadex", "CheckModule SKETCH: negative", "WALL00")]
      [InlineData("display.lic|wall.lic", "core", "CheckModule WALL00: negative", "DISPLA")]
      [InlineData("display.lic|sketch.lic", "sketch", "CheckModule DISPLA: negative", "SKETCH")]
      public void CheckLicense_FirstCapableProjectWithAFileDecides_AndNothingIsLicensed(string files, string application, string checkedModule, string notChecked)
      {
         using (new LicenseFiles(files))
         {
            var result = Run("check", "-a", application);

            // Whichever project decides, the refused file licenses nothing, so the exit code is
            // always ModuleWasNotActivated.
            Assert.Equal((int)ExitCodes.ModuleWasNotActivated, result.ExitCode);
            Assert.Contains(checkedModule, result.Output);
            // In the second row, display.lic is present but DISPLA never appears, because WALL00
            // decides first for core. This shows that the project order, not which files exist,
            // picks the module.
            Assert.DoesNotContain(notChecked, result.Output);
         }
      }
   }
}
