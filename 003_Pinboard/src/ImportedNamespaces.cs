// Namespaces that Pinboard's files import with `using` but from which they use nothing (their types were
// moved or removed before this code was written): declared empty, so the imports resolve.

namespace Pinboard.AppMenu.AllItemsWindow
{
}

namespace Pinboard.AppMenu.Converters
{
}

namespace Pinboard.AppMenu.ImportPage
{
}

namespace Pinboard.C
{
}

namespace Pinboard.C.Models
{
}

namespace Pinboard.Controls
{
}

namespace Pinboard.ItemUtils
{
}

namespace Pinboard.Localizable
{
}

namespace PaperRemote.View.PenStatus
{
}
