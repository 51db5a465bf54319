using System.Reflection;
using System.Runtime.InteropServices;

[assembly: AssemblyTitle("Qualadex")]
[assembly: AssemblyDescription("Multi-user pen and touch sketching whiteboard")]
[assembly: AssemblyCompany("GalroTix")]
[assembly: AssemblyProduct("Sketch")]
[assembly: AssemblyCopyright("Copyright ©  2019")]
[assembly: ComVisible(false)]

[assembly: AssemblyVersion("3.11.0.0")]
[assembly: AssemblyFileVersion("3.11.0.0")]
