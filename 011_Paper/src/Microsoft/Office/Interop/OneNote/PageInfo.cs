using System;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.OneNote
{
	// Summary:
	//     Specifies how much information to request.
	[TypeIdentifier("f2a7ee29-8bf6-4a6d-83f1-098e366c709c", "Microsoft.Office.Interop.OneNote.PageInfo")]
	[Guid("8E4BA554-9AC4-4E7B-B6E6-39705192F8D1")]
	public enum PageInfo
	{
		// Summary:
		//     Gets the minimum amount of information. Binary data elements and selection
		//     are not included.
		piBasic = 0,
		//
		// Summary:
		//     Gets all data and selection information.
		piAll = 3,
		//
		// Summary:
		//     Retrieves binary data elements.
		piBinaryData = 1,
		//
		// Summary:
		//     Gets both binary data elements and selection.
		piBinaryDataSelection = 3,
		//
		// Summary:
		//     Retrieves selected elements.
		piSelection = 2,
	}
}
