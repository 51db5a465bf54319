// Stand-in for the Surface SDK 2.0 (Microsoft.Surface.Presentation, not served). Its callers import
// these namespaces but use no type from them; a namespace exists in an assembly only through a type,
// so each holds one internal placeholder type, used by nothing.

namespace Microsoft.Surface.Presentation
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace Microsoft.Surface.Presentation.Controls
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
