using System;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.OneNote
{
	// Summary:
	//     Specifies the style of a new page.
	[TypeIdentifier("f2a7ee29-8bf6-4a6d-83f1-098e366c709c", "Microsoft.Office.Interop.OneNote.NewPageStyle")]
	[Guid("47656582-CDF9-4933-86A5-4D192D6AC8CC")]
	public enum NewPageStyle
	{
		// Summary:
		//     (Default.) A blank page with a title.
		npsDefault = 0,
		//
		// Summary:
		//     A blank page without a title.
		npsBlankPageNoTitle = 2,
		//
		// Summary:
		//     A blank page with a title.
		npsBlankPageWithTitle = 1,
	}
}
