/*
 * Main parses the arguments with ArgumentParser, then either writes a URL protocol key under
 * HKEY_CLASSES_ROOT or deletes that key's whole tree. It returns 0 on success, 1 after printing
 * usage when parsing fails, and 2 when any exception occurs, such as missing registry write rights
 * or uninstalling a protocol that has no key.
 */
using Microsoft.Win32;
using System;

namespace RegisterProtocolHandler
{
	class Program
	{
		/// <summary>
		/// Main
		/// </summary>
		/// <param name="args">-i <protocol> <command> [additional arguments] OR -u <protocol></param>
		static int Main(string[] args)
		{
			try
			{
				ArgumentParser parser = new ArgumentParser();

				if (parser.ParseArguments(args))
				{
					if (parser.Install == true)
					{
						using (RegistryKey protocolKey = Registry.ClassesRoot.CreateSubKey(parser.Protocol))
						{
							// The empty "URL Protocol" value is what makes Windows treat this key
							// as a URL scheme handler.
							protocolKey.SetValue("URL Protocol", "");
							protocolKey.SetValue("", "URL:" + parser.Protocol + " protocol");

							using (RegistryKey iconKey = protocolKey.CreateSubKey("DefaultIcon"))
							{
								iconKey.SetValue("", parser.Icon);
							}

							using (RegistryKey shellKey = protocolKey.CreateSubKey(@"shell\open\command"))
							{
								// Windows replaces the "%1" in this command with the full launched
								// URL.
								shellKey.SetValue("", parser.Command);
							}
						}

						Console.WriteLine("Successfully installed protocol " + parser.Protocol + " to " + parser.Command);
					}
					else if (parser.Install == false)
					{
						Registry.ClassesRoot.DeleteSubKeyTree(parser.Protocol);
						Console.WriteLine("Successfully un-installed protocol " + parser.Protocol);
					}
				}
				else
				{
					Console.WriteLine(@"
Usage:
Install protocol handler: RegisterProtocolHandler -i <protocol> ""<command>"" [additional arguments]
Un-Install protocol handler: RegisterProtocolHandler -u <protocol>

Arguments:
    protocol: String defining the protocol e.g.: myapp (only alphanumeric characters)
    command: Path to executable
    additional arguments: multiple additional arguments that will be attached to the command when run
");
					return 1;
				}
			}
			catch (Exception e)
			{
				Console.WriteLine("ERROR: Exception: " + e);
				return 2;
			}

			return 0;
		}
	}
}
