// Namespaces that Paper's files import but take no type from. A namespace exists only through a
// type, so each holds one internal placeholder type, used by nothing.

namespace Paper.Exporter
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace Paper.Models
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace PenStateLibrary.Helper
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace PenConfigLibrary.Pens
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace MultiUserControls.Telemetry
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace Common.Messaging
{
    internal static class NamespacePlaceholder
    {
    }
}
