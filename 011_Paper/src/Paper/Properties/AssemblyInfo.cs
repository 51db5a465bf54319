using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[assembly: AssemblyTitle("Paper")]
[assembly: AssemblyDescription("Pages written with a digital pen, shown live")]
[assembly: AssemblyCompany("GalroTix")]
[assembly: AssemblyProduct("Write")]
[assembly: ComVisible(false)]

[assembly: InternalsVisibleTo("Tests")]

[assembly: AssemblyVersion("2.0.0.0")]
[assembly: AssemblyFileVersion("2.0.0.0")]
