// AppMenu/Utilities/ReactionFilterPanel.xaml.cs imports this namespace but takes no type from it. A namespace exists in an assembly only
// through a type, so it holds one internal placeholder type, used by nothing.

namespace Pinboard.View.Viewer.ContentItems
{
    internal static class NamespacePlaceholder
    {
    }
}
