/*
 * Entry point that lets assemblies embedded as manifest resources in this executable be loaded
 * when the runtime cannot find them elsewhere. Main hooks the resolver before it starts the WPF
 * application, so the handler is in place for every assembly the application later asks for.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Paper
{
    /// <summary>
    ///     Bootstrap function that initializes Paper.
    ///     <para />
    ///     This function is needed due to limitations in C# Main() definition.
    /// </summary>
    internal class ProgramStartup
    {
        [STAThread]
        public static void Main()
        {
            // Must be registered before App.Main, because App's own dependencies can be requested
            // while it starts up.
            AppDomain.CurrentDomain.AssemblyResolve += OnResolveAssembly;
            App.Main();
        }

        private static Assembly OnResolveAssembly(object sender, ResolveEventArgs e)
        {
            Assembly coreExecutingAssembly = Assembly.GetExecutingAssembly();
            AssemblyName name = new AssemblyName(e.Name);
            string dllName = name.Name + ".dll";


            IEnumerable<string> resources = coreExecutingAssembly
                                            .GetManifestResourceNames()
                                            .Where(s => s.EndsWith(dllName));

            if (resources.Any())
            {
                string assemblyName = resources.First();
                using (Stream stream = coreExecutingAssembly.GetManifestResourceStream(assemblyName))
                {
                    if (stream == null)
                        return null;

                    var block = new byte[stream.Length];
                    try
                    {
                        stream.Read(block, 0, block.Length);
                        return Assembly.Load(block);
                    }
                    catch (IOException)
                    {
                        return null;
                    }
                    catch (BadImageFormatException)
                    {
                        return null;
                    }
                }
            }
            else
            {
                // Returning null here and in the other failure cases leaves the request unresolved
                // by this handler.
                return null;
            }
        }
    }
}
