/*
 * Argument-free option set used by the list and version verbs.
 */
namespace we.LicenseTool
{
   class EmptyOptions
   {
   }
}
