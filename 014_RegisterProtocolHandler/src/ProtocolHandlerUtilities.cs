using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Security.Principal;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace RegisterProtocolHandler
{
	/// <summary>
	/// Static protocol handler utilities for easy use in other
	/// processes.
	/// </summary>
	public class ProtocolHandlerUtilities
	{
		/// <summary>
		/// Get the registered protocol handler if existing, null if not existing
		/// </summary>
		/// <param name="protocol">Protocol to get</param>
		/// <returns>Executable and parameters defined</returns>
		public static string GetRegisteredProtocolHandler(string protocol)
		{
			// Opened read-only; returns null when the scheme or its command key is absent.
			using (RegistryKey key = Registry.ClassesRoot.OpenSubKey(protocol + @"\shell\open\command", false))
			{
				return key?.GetValue("") as string;
            }
		}

		/// <summary>
		/// Registers this calling application as a custom
		/// protocol handler
		/// </summary>
		/// <param name="protocol">Protocol to register without ://</param>
		/// <param name="additionalParameters">Optional additional parameters</param>
		/// <returns>True if successful, otherwise false.</returns>
		public async static Task<bool> RegisterThisApplication(string protocol, params string[] additionalParameters)
		{
			// Same rule as the command-line tool, checked here so a bad name throws to the caller
			// instead of being logged and returning false.
			if (!Regex.IsMatch(protocol, "^[a-zA-Z][a-zA-Z0-9]*$") ||
				string.IsNullOrWhiteSpace(protocol))
			{
				throw new ArgumentOutOfRangeException("protocol", "Needs to be alphanumeric and not null or empty");
			}

			try
			{
				// Check if we are already installed
				if (IsThisApplicationRegistered(protocol))
				{
					return true;
				}
				else
				{
					string arguments = $" -i \"{protocol}\" \"{ThisExe}\"";
					// Runs the tool exe that holds this assembly, so it must sit next to the
					// caller; success means its exit code is 0.
					return await RunProcessAsync(
						new Uri(typeof(ProtocolHandlerUtilities).Assembly.CodeBase).LocalPath,
						arguments) == 0;
				}
			}
			catch (Exception e)
			{
				Trace.TraceError("RegisterThisApplication failed: {0}", e);
			}

			return false;
		}

		/// <summary>
		/// Checks if this protocol is registered
		/// </summary>
		/// <returns></returns>
		public static bool IsThisApplicationRegistered(string protocol)
		{
			string exe = GetRegisteredProtocolHandler(protocol);
			// A substring match on the path, so a handler whose command merely contains this path
			// also counts as registered.
			return exe?.Contains(ThisExe) == true;
		}

		/// <summary>
		/// Run process
		/// </summary>
		/// <param name="fileName">Executable</param>
		/// <param name="arguments">Arguments</param>
		/// <returns>Return value of the process</returns>
		static private Task<int> RunProcessAsync(string fileName, string arguments)
		{
			var tcs = new TaskCompletionSource<int>();

			var process = new Process
			{
				StartInfo = {
					FileName = fileName,
					Arguments = arguments
				},
				EnableRaisingEvents = true
			};

			// Exited only fires because EnableRaisingEvents is set; the process is disposed here
			// after its exit code is read.
			process.Exited += (sender, args) =>
			{
				tcs.SetResult(process.ExitCode);
				process.Dispose();
			};

			process.Start();

			return tcs.Task;
		}

		/// <summary>
		/// Path to our exe
		/// </summary>
		static string ThisExe
		{
			get
			{
				return new Uri(Assembly.GetEntryAssembly().CodeBase).LocalPath;
			}
		}
	}
}
