using System;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.OneNote
{
	// Summary:
	//     Specifies the type of object to create or delete in the notebook hierarchy.
	[Guid("65D0EDAB-9D2F-479C-81C2-E0B481734320")]
	[TypeIdentifier("f2a7ee29-8bf6-4a6d-83f1-098e366c709c", "Microsoft.Office.Interop.OneNote.CreateFileType")]
	public enum CreateFileType
	{
		// Summary:
		//     Do not create a new object because it already exists.
		cftNone = 0,
		//
		// Summary:
		//     A notebook.
		cftNotebook = 1,
		//
		// Summary:
		//     A section group.
		cftFolder = 2,
		//
		// Summary:
		//     A section.
		cftSection = 3,
	}
}
