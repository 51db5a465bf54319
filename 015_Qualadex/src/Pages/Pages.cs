// Namespace of Qualadex's app menu pages (imported by the regional tracking undo); the pages come with the app menu.
namespace Qualadex.Pages
{
}
