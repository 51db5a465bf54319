using System;
using System.Text.RegularExpressions;
using System.IO;

namespace RegisterProtocolHandler
{
	/// <summary>
	/// Command line argument parser.
	/// </summary>
	public class ArgumentParser
	{
		/// <summary>
		/// Protocol that shall be registered
		/// </summary>
		public string Protocol { get; private set; }

		/// <summary>
		/// Icon (from executable)
		/// </summary>
		public string Icon { get; private set; }

		/// <summary>
		/// Command that shall be executed for this protocol
		/// </summary>
		public string Command { get; private set; }

		/// <summary>
		/// If true, the protocol will be installed, if false un-installed
		/// </summary>
		public bool? Install { get; private set; }

		/// <summary>
		/// Parse argument string array
		/// </summary>
		/// <param name="args">Arguments</param>
		/// <returns></returns>
		public bool ParseArguments(string[] args)
		{
			// Both modes need at least a switch and a protocol; anything shorter falls through to
			// return false.
			if (args.Length >= 2)
			{
				switch(args[0])
				{
				case "-i":
					Install = true;
					break;
				case "-u":
					Install = false;
					break;
				default:
					Console.WriteLine("ERROR: No install (-i) or un-install (-u) argument defined");
					return false;
				}

				Protocol = args[1];
				// The pattern already rejects empty and whitespace input, so the second test never
				// changes the result; a null protocol cannot reach here from the args array.
				if (!Regex.IsMatch(Protocol, "^[a-zA-Z][a-zA-Z0-9]*$") ||
					string.IsNullOrWhiteSpace(Protocol))
				{
					Console.WriteLine("ERROR: Argument protocol is not alphanumeric");
					return false;
				}

				if (Install == true)
				{
					if (args.Length < 3)
					{
						Console.WriteLine("ERROR: Incorrect number of arguments");
						return false;
					}

					// The file must exist at parse time, so a relative path is resolved against
					// the current directory, not against where the scheme is later launched from.
					if (!File.Exists(args[2]))
					{
						Console.WriteLine($"ERROR: File {args[2]} does not exist");
						return false;
					}

					// Generate command based on arguments
					Command = "\"" + args[2] + "\" \"%1\"";
					// Icon keeps only the file name, e.g. "C:\Apps\my.exe" gives "my.exe,1", which
					// the shell then looks up without the folder.
					Icon = Path.GetFileName(args[2]) + ",1";
					for (int i = 3; i < args.Length; i++)
					{
						// Each extra argument is wrapped in quotes after "%1", e.g. "\"app.exe\"
						// \"%1\" \"-x\"".
						Command += " \"" + args[i] + '"';
					}

					return true;
				}
				else if (Install == false)
				{
					return true;
				}
			}

			return false;
		}
	}
}
