using LicProtector;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using Licensing;
using we.LicenseTool;
using we.LicenseTool.BuildInfo;

// General Information about an assembly is controlled through the following
// set of attributes. Change these attribute values to modify the information
// associated with an assembly.
[assembly: AssemblyTitle("License Tool")]
[assembly: AssemblyDescription("")]
[assembly: AssemblyConfiguration("32bit")]
[assembly: AssemblyCompany("GalroTix")]
[assembly: AssemblyProduct(Product.Name)]
[assembly: AssemblyCopyright("Copyright ©  2019")]
[assembly: AssemblyTrademark("")]
[assembly: AssemblyCulture("")]

// Setting ComVisible to false makes the types in this assembly not visible
// to COM components. If you need to access a type in this assembly from
// COM, set the ComVisible attribute to true on that type.
[assembly: ComVisible(true)]

// The apps read internal members such as GalroTixLicense.Config; the tests read the LicenseTool's internal options classes.
[assembly: InternalsVisibleTo("Pinboard")]
[assembly: InternalsVisibleTo("Qualadex")]
[assembly: InternalsVisibleTo("Paper")]
[assembly: InternalsVisibleTo("Tests")]


[assembly: SecurityPermission(SecurityAction.RequestMinimum, UnmanagedCode = true)]
// Version information for an assembly consists of the following four values:
//
//      Major Version
//      Minor Version
//      Build Number
//      Revision
[assembly: AssemblyVersion(BuildVersion.ShortBuild + ".0")]
[assembly: AssemblyFileVersion(BuildVersion.TechnicalVersion)]
