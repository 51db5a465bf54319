// Export/ImageExporter.cs and Export/Print.cs import this namespace but takes no type from it. A namespace exists in an assembly only
// through a type, so it holds one internal placeholder type, used by nothing.

namespace Pinboard.View.Shell
{
    internal static class NamespacePlaceholder
    {
    }
}
