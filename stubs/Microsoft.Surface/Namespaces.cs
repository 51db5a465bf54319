// Stand-in for the Surface SDK 2.0 (Microsoft.Surface.Presentation, not served). XAML names its types through the
// SDK's XML namespace. Microsoft.Surface and Microsoft.Surface.Presentation.Input are imported by callers that use no
// type from them; a namespace exists in an assembly only through a type, so each holds one internal placeholder type,
// used by nothing.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/surface/2008", "Microsoft.Surface.Presentation")]
[assembly: XmlnsDefinition("http://schemas.microsoft.com/surface/2008", "Microsoft.Surface.Presentation.Controls")]

namespace Microsoft.Surface
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace Microsoft.Surface.Presentation.Input
{
    internal static class NamespacePlaceholder
    {
    }
}
