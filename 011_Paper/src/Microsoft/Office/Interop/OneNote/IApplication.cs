using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.OneNote
{
	// Summary:
	//     Provides access to elements of the Microsoft OneNote object model.
	[ComImport]
	[TypeIdentifier]
	[Guid("2DA16203-3F58-404F-839D-E4CDE7DD0DED")]
	public interface IApplication
	{
		// Summary:
		//     Returns an XML representation of a notebook hierarchy.
		//
		// Parameters:
		//   bstrStartNodeID:
		//     A string that contains the ID of the parent notebook, section group, section,
		//     or page from which to start the hierarchy.
		//
		//   hsScope:
		//     A Microsoft.Office.Interop.OneNote.HierarchyScope value that specifies how
		//     much of the hierarchy to include.
		//
		//   pbstrHierarchyXmlOut:
		//     An XML string that represents a notebook hierarchy.
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(1610743808)]
		void GetHierarchy([In][MarshalAs(UnmanagedType.BStr)] string bstrStartNodeID, [In] HierarchyScope hsScope, [Out][MarshalAs(UnmanagedType.BStr)] out string pbstrHierarchyXmlOut);
		//
		// Summary:
		//     Opens a notebook, section group, or section that resides at the specified
		//     path on the local computer or on a network.
		//
		// Parameters:
		//   bstrPath:
		//     A string that contains the path to the notebook, section group, or section
		//     to open.
		//
		//   bstrRelativeToObjectID:
		//     A string that specifies the ID of a local notebook folder that the path that
		//     pbstrPath specifies is relative to. If you don't use a relative path, set this
		//     parameter to null.
		//
		//   pbstrObjectID:
		//     A string that contains the ID of the notebook, section group, or section that
		//     the method opens.
		//
		//   cftIfNotExist:
		//     A Microsoft.Office.Interop.OneNote.CreateFileType value that specifies whether
		//     to create a notebook, section group, or section at the specified path.
		[DispId(1610743810)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		void OpenHierarchy([In][MarshalAs(UnmanagedType.BStr)] string bstrPath, [In][MarshalAs(UnmanagedType.BStr)] string bstrRelativeToObjectID, [Out][MarshalAs(UnmanagedType.BStr)] out string pbstrObjectID, [In] CreateFileType cftIfNotExist = CreateFileType.cftNone);
		//
		// Summary:
		//     Deletes the specified notebook, section group, section, or page.
		//
		// Parameters:
		//   bstrObjectID:
		//     A string that contains the ID of the object to delete.
		//
		//   dateExpectedLastModified:
		//     A Date that contains a timestamp that's used to check for a version mismatch
		//     that prevents data loss.
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(1610743811)]
		void DeleteHierarchy([In][MarshalAs(UnmanagedType.BStr)] string bstrObjectID, [Optional][DateTimeConstant(599264352000000000L)][In] DateTime dateExpectedLastModified);
		//
		// Summary:
		//     Creates a new page in the specified section with the specified style.
		//
		// Parameters:
		//   bstrSectionID:
		//     A string that contains the ID of the section in which to add the new page.
		//
		//   pbstrPageID:
		//     A string that contains the ID of the new page if the method is successful.
		//
		//   npsNewPageStyle:
		//     A Microsoft.Office.Interop.OneNote.NewPageStyle constant that specifies the
		//     style of the newly created page.
		[DispId(1610743812)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		void CreateNewPage([In][MarshalAs(UnmanagedType.BStr)] string bstrSectionID, [Out][MarshalAs(UnmanagedType.BStr)] out string pbstrPageID, [In] NewPageStyle npsNewPageStyle = NewPageStyle.npsDefault);
		//
		// Summary:
		//     Returns XML data that describes the specified page.
		//
		// Parameters:
		//   bstrPageID:
		//     A string that contains the ID of the page that the XML content describes.
		//
		//   pbstrPageXmlOut:
		//     An XML string that contains page content.
		//
		//   pageInfoToExport:
		//     A Microsoft.Office.Interop.OneNote.PageInfo value that specifies the amount
		//     of information to include in the pbstrPageXmlOut parameter.
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(1610743815)]
		void GetPageContent([In][MarshalAs(UnmanagedType.BStr)] string bstrPageID, [Out][MarshalAs(UnmanagedType.BStr)] out string pbstrPageXmlOut, [In] PageInfo pageInfoToExport = PageInfo.piBasic);
		//
		// Summary:
		//     Updates the specified content in the specified page.
		//
		// Parameters:
		//   bstrPageChangesXmlIn:
		//     An XML string that contains page changes.
		//
		//   dateExpectedLastModified:
		//     A Date that contains a timestamp that's used to check for a version mismatch
		//     that prevents data loss.
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(1610743816)]
		void UpdatePageContent([In][MarshalAs(UnmanagedType.BStr)] string bstrPageChangesXmlIn, [Optional][DateTimeConstant(599264352000000000L)][In] DateTime dateExpectedLastModified);
	}
}
