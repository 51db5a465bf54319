// Namespaces of the framework that Qualadex, Paper and Pinboard import but take no type from. A namespace exists in
// an assembly only through a type, so each holds one internal placeholder type, used by nothing.

namespace InputFramework.MultiUserControls.Behaviors.PreProcessing
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace InputFramework.MultiUserControls.Collaboration
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace InputFramework.MultiUserControls.Interfaces
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace InputFramework.MultiUserControls.Touch
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace InputFramework.MultiUserControls.Utilities.VisualTree
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace InputFramework.MultiUserControls.NUITouchControls
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace InputFramework.MultiUserControls.Resources
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace InputFramework.MultiUserControls.StyleSelector
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace InputFramework.MultiUserControls.Themes
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace InputFramework.MultiUserControls.UXControls
{
    internal static class NamespacePlaceholder
    {
    }
}
