// Namespaces of the framework's device layer that Paper (011 FilterPanel.xaml.cs) and Pinboard
// (Settings/GlobalSettings.cs) import but take no type from. A namespace exists in an
// assembly only with a type in it, so each holds one empty internal marker.
namespace InputFramework.Input
{
    internal static class NamespaceMarker
    {
    }
}

namespace InputFramework.Pen
{
    internal static class NamespaceMarker
    {
    }
}

namespace InputFramework.Touch
{
    internal static class NamespaceMarker
    {
    }
}

namespace InputFramework.AppDevices
{
    internal static class NamespaceMarker
    {
    }
}

namespace InputFramework.Logging
{
    internal static class NamespaceMarker
    {
    }
}
