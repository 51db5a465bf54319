using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Office.Interop.OneNote;
using System.Xml.Linq;
using System.Windows.Controls;
using System.Xml.Serialization;
using Paper.ViewModel;
using System.Windows.Media;
using System.IO;
using System.Windows;

/// <summary>
/// Exports Paper pages as ink to OneNote.
/// </summary>

public class OneNoteExportUtility
{
    Microsoft.Office.Interop.OneNote.Application _oneNote;
    public OneNoteExportUtility()
    {
        // Initializing.
        _oneNote = new Microsoft.Office.Interop.OneNote.Application();
    }

    /// <summary>
    /// Stops at the first page that fails and returns false; pages already written to OneNote stay
    /// there.
    /// </summary>
    public bool ExportPagesToOneNote(IEnumerable<PageViewModel> pages, string sectionName)
    {
        // Running suffix shared by all duplicate page numbers in one call, so the addresses become
        // "-clone1", "-clone2" and so on.
        int offset = 0;
        string notebookPath = GetSettingsNoteBookName();
    
        // This will create a new notebook if there isn't one already and return the notebookID. If it can't create the notebook, it returns null.
        string notebookID = FindOrCreateNotebook(notebookPath);
        if (notebookID == null)
            return false;


        // This will create a new section if there isn't one already and return the sectionID. If it can't create the section, it returns null
        string sectionID = FindOrCreateSection(sectionName, notebookPath);
        if (sectionID == null)
            return false;

        foreach (PageViewModel page in pages)
        {
            // take a copy of strokes and rotate and scale it appropriate for OneNote.
            var strokes = page.Strokes.Clone(); // Storing this here to keep it up to date.
                // Rotation is applied before the fivefold scale, and both pass true so the stylus
                // tip transform changes as well.
                strokes.Transform(new RotateTransform(page.GetAlignedOrientation()).Value, true);
                // Scales both axes by 5, so a point at (10, 20) ends up at (50, 100).
                strokes.Transform(new System.Windows.Media.Matrix() { OffsetX = 0, OffsetY = 0, M11 = 5, M12 = 0, M21 = 0, M22 = 5}, true);

            foreach (InputFramework.MultiUserControls.Ink.Stroke stroke in strokes)
            {
                // Folds the tip transform into Width and Height, then resets it to identity. A 2
                // by 2 tip scaled by 5 becomes 10 by 10. Rotation can make components negative,
                // hence Math.Abs.
                Point point = new Point(stroke.DrawingAttributes.Width, stroke.DrawingAttributes.Height);
                    point = stroke.DrawingAttributes.StylusTipTransform.Transform(point);
                    stroke.DrawingAttributes.StylusTipTransform = new System.Windows.Media.Matrix() { OffsetX = 0, OffsetY = 0, M11 = 1, M12 = 0, M21 = 0, M22 = 1 };
                    stroke.DrawingAttributes.Width = Math.Abs(point.X);
                    stroke.DrawingAttributes.Height = Math.Abs(point.Y);
            }

            // Duplicates are matched by PageNumber alone, and each one gets its own address so the
            // Meta lookup keeps them apart.
            if (pages.Count(c => c.PageNumber == page.PageNumber) > 1) //This is a special case to account for the potential of duplicate pages in a notebook.
            {
                if ((FindOrCreatePage(sectionID, page.PageAddress + "-clone" + (++offset).ToString(), page.PageNumber, strokes)) == null)
                    return false;
            }
            else if (FindOrCreatePage(sectionID, page.PageAddress, page.PageNumber, strokes) == null) // This will create a new notebook page if there isn't one already and return the pageID. If it can't create the notebook page, it returns null
               return false;
                        
        }
        return true;
    }


    #region OneNote Processes

    // This is basically a sanity check to ensure Paper is freaking out about the same notebook that OneNote is.
    private string GetSettingsNoteBookName()
    {
        // Grabbing the user profile folder.           
        var userProfileFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);

        // Grabbing the notebook name that is currently stored. This will be blank if Paper has never run on this machine before.
        var notebookPath = Paper.Properties.Settings.Default.NoteBookName;

        // This is where we set the notebook name. Only if it hasn't been set before
        if (notebookPath == "")
        {
            // Used only while the stored setting is empty; the default is never written back to
            // the settings.
            notebookPath = userProfileFolderPath + @"\Documents\galrotix Paper";
        }
               
        return notebookPath;
    }

    // This returns the entire notebook hierarchy
    private string GetEntireHierarchy()
    {
        string xmlTree;
        // A null start ID returns every notebook, section and page.
        _oneNote.GetHierarchy(null, HierarchyScope.hsPages, out xmlTree);
        return xmlTree;
    }


    // This creates a new section, and returns it's ID when finished. If it fails for some reason it will return null.
    private string CreateNewSection(string sectionName, string notebookPath)
    {
        try
        {
            string sectionID;
            // The section file is notebookPath\sectionName.one. Any exception gives null, and the
            // export then returns false.
            _oneNote.OpenHierarchy(notebookPath + @"\" + sectionName + @".one", string.Empty, out sectionID, CreateFileType.cftSection);
            return sectionID;
        }
        catch
        {
            return null;
        }
    }

    // This creates a new notebook, and returns it's ID when finished. If it fails for some reason it will return null.
    private string CreateNewNotebook(string notebookPath)
    {
        try
        {
            string notebookID;
            _oneNote.OpenHierarchy(notebookPath, string.Empty, out notebookID, CreateFileType.cftNotebook);
            return notebookID;
        }
        catch
        {
            return null;
        }
    }

    // This looks over the notebooks and Finds the notebookPath and returns its ID, if the notebookPath doesn't exist it creates one.
    private string FindOrCreateNotebook(string notebookPath)
    {
        string tree;
        _oneNote.GetHierarchy(null, HierarchyScope.hsNotebooks, out tree);

        var descendants = XDocument.Parse(tree).Descendants().Where(n => n.Name.LocalName == "Notebook");
        foreach (var n in descendants)
        {
            // Exact, case-sensitive comparison against the notebook path.
            if ((n.Attribute("path").Value) == notebookPath)
               return (n.Attribute("ID").Value);
        }
        return CreateNewNotebook(notebookPath);
    }

    // This looks over the sections of a notebookPath to find the sectionName and returns its ID, if the notebookPath doesn't exist it creates one.
    private string FindOrCreateSection(string sectionName, string notebookPath)
    {
        string tree;
        _oneNote.GetHierarchy(null, HierarchyScope.hsSections, out tree);

        var descendants = XDocument.Parse(tree).Descendants().Where(n => n.Name.LocalName == "Section");
        foreach (var n in descendants)
        {
            if ((n.Attribute("name").Value == sectionName) && (n.Attribute("path").Value == notebookPath + @"\" + sectionName + @".one"))
                return (n.Attribute("ID").Value);
        }
        return CreateNewSection(sectionName, notebookPath);
    }

    //This creates a new OneNote page in the right section - default.one
    private string CreateNewPage(InputFramework.MultiUserControls.Ink.ObservableStrokeCollection strokes, string sectionID, string pageAddress, int pageNumber, int count = 0)
    {
        try
        { 
            string pageID;
            _oneNote.CreateNewPage(sectionID, out pageID, NewPageStyle.npsBlankPageWithTitle);
            string page;
            _oneNote.GetPageContent(pageID, out page, PageInfo.piBinaryDataSelection);
            XDocument doc = XDocument.Parse(page); //this is the XML of what we just created....
            XNamespace one = doc.Root.Name.Namespace;

            //This places a Title in the content of the notebookPath page.
            doc.Descendants().Where(t => t.Name.LocalName == "T").First().Value = "Page " + (count > 0 ? pageNumber.ToString() + @" Update No. " + count.ToString() : pageNumber.ToString());

            XElement ins = new XElement(one + "InkDrawing");
            XElement s = new XElement(one + "Data");       
            // If conversion fails it yields null, the Value setter throws, and the catch below
            // returns null.
            s.Value = ConvertStrokesToBase64String(strokes.InnerStrokeCollection);
            ins.Add(s);

            //This adds a meta tag that includes the page address and number.
            XElement meta = new XElement(one + "Meta");
            meta.SetAttributeValue("name", "pageID");
            // The address and number are joined with no separator, so "A1" with page 3 gives
            // "A13". FindOrCreatePage searches for the same string.
            meta.SetAttributeValue("content", pageAddress + pageNumber.ToString());
            doc.Descendants().Where(t => t.Name.LocalName == "Page").First().Add(ins); //CRITICAL WE HAVE TO ADD THE INK BEFORE THE CONTENT
            // First() throws when the page has no QuickStyleDef, which also ends in a null return.
            doc.Descendants().Where(t => t.Name.LocalName == "QuickStyleDef").First().AddAfterSelf(meta);
            _oneNote.UpdatePageContent(doc.ToString());

            return pageID;
        }
        catch 
        {
            return null;
        }
    }

    // This looks over the notebookPagections of a section to find the sectionName and returns its ID, if the notebookPath doesn't exist it creates one.
    private string FindOrCreatePage(string sectionID, string pageAddress, int pageNumber, InputFramework.MultiUserControls.Ink.ObservableStrokeCollection strokes)
    {
        // Pages are found by their Meta content, and the page element is taken as the Meta's
        // parent.
        string tree = GetEntireHierarchy();

        // This will loop through all of the sections.
        var section = XDocument.Parse(tree).Descendants().Where(n => (n.Name.LocalName == "Section") && (n.Attribute("ID").Value == sectionID));

        // Suggests an error has occured where there is more than one section
        if (section.Count() == 1)
        {
            // This will loop through all of the pages.
            var page = section.ElementAt(0).Descendants().Where(p => (p.Name.LocalName == "Meta") && (p.Attribute("content").Value == pageAddress + pageNumber.ToString())).Select(p => p.Parent);

            // This will only be true when there is at least one match - we check for updates.
            if (page.Count() > 0)
            {
                int count = 0;
                foreach (var n in page)
                {
                    // Only the first matching page never modified since creation is deleted. count
                    // is the number of matches passed before it, or all matches if none qualifies.
                    // Example: two edited copies and then an untouched one give count 2.
                    if (n.Attribute("dateTime").Value == n.Attribute("lastModifiedTime").Value)
                    {
                        _oneNote.DeleteHierarchy(n.Attribute("ID").Value);
                        break;
                    }
                    count++;
                }
                return CreateNewPage(strokes, sectionID, pageAddress, pageNumber, count);
            }
            else
            {
                return CreateNewPage(strokes, sectionID, pageAddress, pageNumber);
            }

        }
        // Reached when the section ID is not found exactly once, which makes the export fail.
        return null;
    }

    private string ConvertStrokesToBase64String(System.Windows.Ink.StrokeCollection strokes)
    {
        try
        {
            var memoryStream = new System.IO.MemoryStream();
            using (memoryStream)
            {
                strokes.Save(memoryStream);
                memoryStream.Position = 0;
            }
            // MemoryStream.ToArray still returns the data after the stream has been disposed.
            return Convert.ToBase64String(memoryStream.ToArray());
        }
        catch
        {
            return null;
        }
    }
    #endregion OneNote Processes


}
