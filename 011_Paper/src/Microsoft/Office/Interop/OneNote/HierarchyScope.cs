using System;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.OneNote
{
	// Summary:
	//     Specifies how much of the notebook hierarchy to include.
	[TypeIdentifier("f2a7ee29-8bf6-4a6d-83f1-098e366c709c", "Microsoft.Office.Interop.OneNote.HierarchyScope")]
	[Guid("97CB5BF9-BF0C-47E5-A9BB-6B189BCA3C25")]
	public enum HierarchyScope
	{
		// Summary:
		//     Includes only the notebook, section group, section, or page itself.
		hsSelf = 0,
		//
		// Summary:
		//     Includes the immediate child notebooks, section groups, sections, or pages
		//     of the given object.
		hsChildren = 1,
		//
		// Summary:
		//     Includes all notebooks, section groups, and sections of the current Microsoft
		//     OneNote application.
		hsNotebooks = 2,
		//
		// Summary:
		//     Includes all section groups and sections of the given notebook.
		hsSections = 3,
		//
		// Summary:
		//     Includes all pages of the given section.
		hsPages = 4,
	}
}
