/*
 * Checks the protocol-handler tool end to end: Run launches it as a child process under mono, and
 * the tests then read the keys it wrote in HKEY_CLASSES_ROOT through Microsoft.Win32.Registry. The
 * constructor and Dispose both delete the fixed test keys, so every test starts and ends without
 * them. The checked exit codes are 0 on success, 1 for argument errors (with usage text) and 2
 * when uninstall hits an exception. The last test calls the library's registration methods inside
 * a separate AppDomain and passes their results back to the test through domain data.
 */
using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
using RegisterProtocolHandler;
using Xunit;

namespace Tests.Foundation
{
	/// <summary>
	/// Runs RegisterProtocolHandler.exe under mono as a user does; Mono keeps HKEY_CLASSES_ROOT in files.
	/// Each test uses its own protocol name, removed again afterwards.
	/// </summary>
	public class RegisterProtocolHandlerTests : IDisposable
	{
		/// <summary>
		/// The tool is the assembly that holds ProtocolHandlerUtilities, so the tests run the
		/// binary they reference; its path also serves as an existing executable for the -i
		/// argument.
		/// </summary>
		static readonly string Tool = typeof(ProtocolHandlerUtilities).Assembly.Location;

		static (int code, string output) Run(string args)
		{
			// Only the tool path is quoted here, so callers must quote any path inside args
			// themselves; UseShellExecute must be false for RedirectStandardOutput to work.
			var start = new ProcessStartInfo("mono", $"\"{Tool}\" {args}") { UseShellExecute = false, RedirectStandardOutput = true };
			using (var process = Process.Start(start))
			{
				// Reading all output before WaitForExit keeps the child from blocking on a full
				// output pipe while the parent waits for it to exit.
				string output = process.StandardOutput.ReadToEnd();
				process.WaitForExit();
				return (process.ExitCode, output);
			}
		}

		// Also removes keys a killed run left behind.
		public RegisterProtocolHandlerTests() => Dispose();

		public void Dispose()
		{
			// With false as the second argument, DeleteSubKeyTree does not throw for a missing
			// key, so cleanup works whether or not a test created it.
			foreach (var name in new[] { "galrotixtestinst", "galrotixtestuninst", "galrotixtestreg" })
				Registry.ClassesRoot.DeleteSubKeyTree(name, false);
		}

		[Fact]
		public void InstallWritesProtocolIconAndCommand()
		{
			// Arguments after the executable are carried into the command line; the expected value
			// below shows each one quoted and placed after "%1".
			var (code, output) = Run($"-i galrotixtestinst \"{Tool}\" --extra");

			Assert.Equal(0, code);
			Assert.Contains("Successfully installed protocol galrotixtestinst", output);
			using (var key = Registry.ClassesRoot.OpenSubKey("galrotixtestinst"))
			{
				// An empty "URL Protocol" value is what marks the key as a URL protocol handler.
				Assert.Equal("", key.GetValue("URL Protocol"));
				Assert.Equal("RegisterProtocolHandler.exe,1", key.OpenSubKey("DefaultIcon").GetValue(""));
				Assert.Equal($"\"{Tool}\" \"%1\" \"--extra\"", key.OpenSubKey(@"shell\open\command").GetValue(""));
			}
		}

		[Fact]
		public void UninstallRemovesProtocol()
		{
			// Asserting the install result first means a failed install cannot pass itself off as
			// an uninstall failure.
			Assert.Equal(0, Run($"-i galrotixtestuninst \"{Tool}\"").code);

			Assert.Equal(0, Run("-u galrotixtestuninst").code);
			// OpenSubKey returns null when the key no longer exists.
			Assert.Null(Registry.ClassesRoot.OpenSubKey("galrotixtestuninst"));
		}

		[Fact]
		public void UninstallOfUnregisteredProtocolPrintsExceptionAndExits2()
		{
			// No test creates this name, so the uninstall always has nothing to remove.
			var (code, output) = Run("-u galrotixtestnone");

			Assert.Equal(2, code);
			Assert.Contains("ERROR: Exception:", output);
		}

		/// <summary>
		/// One validation per case: a hyphen in the name, an executable that does not exist, a
		/// missing executable, an unknown flag, and -u without a name, where only the usage text is
		/// expected.
		/// </summary>
		[Theory]
		[InlineData("-i galrotix-test x", "ERROR: Argument protocol is not alphanumeric")]
		[InlineData("-i galrotixtestbad /nonexistent/app.exe", "ERROR: File /nonexistent/app.exe does not exist")]
		[InlineData("-i galrotixtestbad", "ERROR: Incorrect number of arguments")]
		[InlineData("-x galrotixtestbad", "ERROR: No install (-i) or un-install (-u) argument defined")]
		[InlineData("-u", "Usage:")]
		public void BadArgumentsPrintErrorAndUsageAndExit1(string args, string error)
		{
			var (code, output) = Run(args);

			Assert.Equal(1, code);
			Assert.Contains(error, output);
			Assert.Contains("Usage:", output);
		}

		/// <summary>
		/// Runs inside the child domain through DoCallBack; the three results travel back through
		/// SetData because the test reads them from its own domain with GetData.
		/// </summary>
		static void RegisterInThisDomain()
		{
			bool before = ProtocolHandlerUtilities.IsThisApplicationRegistered("galrotixtestreg");
			bool result = ProtocolHandlerUtilities.RegisterThisApplication("galrotixtestreg").Result;
			AppDomain.CurrentDomain.SetData("results", new[] { before, result, ProtocolHandlerUtilities.IsThisApplicationRegistered("galrotixtestreg") });
		}

		/// <summary>
		/// Discards console output written inside the child domain.
		/// </summary>
		static void SilenceConsole() => Console.SetOut(TextWriter.Null);

		// The utilities register the entry assembly (in Pinboard, Pinboard.exe). The runner's test AppDomain has
		// none, so they run in an AppDomain that has executed the tool, which is then its entry assembly.
		[Fact]
		public void RegisterThisApplicationRunsToolForEntryExe()
		{
			// Reusing the current SetupInformation lets the child domain resolve the same
			// assemblies as the test domain.
			var domain = AppDomain.CreateDomain("galrotixtest", null, AppDomain.CurrentDomain.SetupInformation);
			domain.DoCallBack(SilenceConsole);
			// The tool runs with no arguments; its return value is ignored.
			domain.ExecuteAssembly(Tool, new string[0]);
			domain.DoCallBack(RegisterInThisDomain);

			// false, true, true: not registered before the call, registration reported success,
			// and registered afterwards.
			Assert.Equal(new[] { false, true, true }, (bool[])domain.GetData("results"));
			// Read from the test's own domain, since the registry is not per domain; the command
			// is the tool path plus "%1", with no extra arguments.
			Assert.Equal($"\"{Tool}\" \"%1\"", ProtocolHandlerUtilities.GetRegisteredProtocolHandler("galrotixtestreg"));
			// GetAwaiter().GetResult() rethrows the original exception, where .Result would wrap
			// it in an AggregateException.
			Assert.Throws<ArgumentOutOfRangeException>(() => ProtocolHandlerUtilities.RegisterThisApplication("galrotix-test").GetAwaiter().GetResult());
			AppDomain.Unload(domain);
		}
	}
}
