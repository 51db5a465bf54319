using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;

[assembly: AssemblyTitle("Pinboard")]
[assembly: AssemblyDescription("Multi-user touch and pen whiteboard")]
[assembly: AssemblyCompany("GalroTix")]
[assembly: AssemblyProduct("Flow")]
[assembly: AssemblyCopyright("Copyright ©  2019")]
[assembly: ComVisible(false)]

[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]

[assembly: AssemblyVersion("3.11.0.0")]
[assembly: AssemblyFileVersion("3.11.0.0")]
