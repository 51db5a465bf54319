// Stand-in for Microsoft.Office.Interop.OneNote.Application, the COM object of the OneNote host
// program. OneNote is not here (and COM activation does not reach a stand-in under Mono): this class
// keeps the notebook hierarchy and the page content in memory, one store per process as the one
// running OneNote is, so Paper's OneNote export runs. The interop enums are compiled by their
// caller (they carry [TypeIdentifier] and cannot be shared), so the methods take them as Enum and
// read them by name.
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml.Linq;

namespace Microsoft.Office.Interop.OneNote
{
    public class Application
    {
        private static readonly XNamespace One = "http://schemas.microsoft.com/office/onenote/2013/onenote";
        private static readonly XElement Notebooks = new XElement(One + "Notebooks", new XAttribute(XNamespace.Xmlns + "one", One.NamespaceName));
        private static DateTime _lastTime;

        /// <summary>
        /// The hierarchy from the node (all notebooks when null), down to notebooks, sections or
        /// pages as the scope (HierarchyScope) says; pages carry their Meta elements.
        /// </summary>
        public void GetHierarchy(string bstrStartNodeID, Enum hsScope, out string pbstrHierarchyXmlOut)
        {
            XElement start = bstrStartNodeID == null ? Notebooks : Find(bstrStartNodeID);
            if (start == null)
            {
                throw NotFound(bstrStartNodeID);
            }
            var copy = new XElement(start);
            string scope = hsScope.ToString();
            string[] kept = scope == "hsNotebooks" ? new[] { "Notebooks", "Notebook" }
                : scope == "hsSections" ? new[] { "Notebooks", "Notebook", "Section" }
                : null;
            if (kept != null)
            {
                copy.Descendants().Where(e => !kept.Contains(e.Name.LocalName)).ToList().ForEach(e => e.Remove());
            }
            pbstrHierarchyXmlOut = copy.ToString();
        }

        /// <summary>
        /// The ID of the notebook or section at the path; with cftNotebook or cftSection it is
        /// created when missing (a section path is the notebook path, a backslash, name.one).
        /// </summary>
        public void OpenHierarchy(string bstrPath, string bstrRelativeToObjectID, out string pbstrObjectID, Enum cftIfNotExist)
        {
            XElement existing = Notebooks.Descendants().FirstOrDefault(e => (string)e.Attribute("path") == bstrPath);
            if (existing != null)
            {
                pbstrObjectID = (string)existing.Attribute("ID");
                return;
            }

            string name = bstrPath.Substring(bstrPath.LastIndexOf('\\') + 1);
            XElement created;
            switch (cftIfNotExist.ToString())
            {
                case "cftNotebook":
                    created = NewNode("Notebook", name, bstrPath);
                    Notebooks.Add(created);
                    break;
                case "cftSection":
                    string notebookPath = bstrPath.Substring(0, Math.Max(0, bstrPath.LastIndexOf('\\')));
                    XElement notebook = Notebooks.Elements(One + "Notebook").FirstOrDefault(e => (string)e.Attribute("path") == notebookPath);
                    if (notebook == null || !name.EndsWith(".one", StringComparison.OrdinalIgnoreCase))
                    {
                        throw NotFound(bstrPath);
                    }
                    created = NewNode("Section", name.Substring(0, name.Length - 4), bstrPath);
                    notebook.Add(created);
                    break;
                default:
                    throw NotFound(bstrPath);
            }
            pbstrObjectID = (string)created.Attribute("ID");
        }

        public void DeleteHierarchy(string bstrObjectID, DateTime dateExpectedLastModified = default(DateTime))
        {
            XElement node = Find(bstrObjectID);
            if (node == null)
            {
                throw NotFound(bstrObjectID);
            }
            node.Remove();
        }

        /// <summary>
        /// A new page at the end of the section: a title (empty) unless the style (NewPageStyle)
        /// is npsBlankPageNoTitle; created and last modified at the same time.
        /// </summary>
        public void CreateNewPage(string bstrSectionID, out string pbstrPageID, Enum npsNewPageStyle)
        {
            XElement section = Find(bstrSectionID);
            if (section == null || section.Name.LocalName != "Section")
            {
                throw NotFound(bstrSectionID);
            }
            string time = NextTime();
            var page = new XElement(One + "Page",
                new XAttribute("ID", NewId()),
                new XAttribute("name", ""),
                new XAttribute("dateTime", time),
                new XAttribute("lastModifiedTime", time),
                new XElement(One + "QuickStyleDef", new XAttribute("index", 0), new XAttribute("name", "PageTitle")));
            if (npsNewPageStyle.ToString() != "npsBlankPageNoTitle")
            {
                page.Add(new XElement(One + "Title", new XElement(One + "OE", new XAttribute("quickStyleIndex", 0), new XElement(One + "T", ""))));
            }
            section.Add(page);
            pbstrPageID = (string)page.Attribute("ID");
        }

        public void GetPageContent(string bstrPageID, out string pbstrPageXmlOut, Enum pageInfoToExport)
        {
            XElement page = Find(bstrPageID);
            if (page == null || page.Name.LocalName != "Page")
            {
                throw NotFound(bstrPageID);
            }
            var copy = new XElement(page);
            copy.SetAttributeValue(XNamespace.Xmlns + "one", One.NamespaceName);
            pbstrPageXmlOut = copy.ToString();
        }

        /// <summary>
        /// Replaces the content of the page the XML names by ID; the page is then last modified
        /// now and named after its title.
        /// </summary>
        public void UpdatePageContent(string bstrPageChangesXmlIn, DateTime dateExpectedLastModified = default(DateTime))
        {
            XElement changes = XElement.Parse(bstrPageChangesXmlIn);
            string id = (string)changes.Attribute("ID");
            XElement page = Find(id);
            if (page == null || page.Name.LocalName != "Page")
            {
                throw NotFound(id);
            }
            page.ReplaceNodes(changes.Nodes());
            XElement title = page.Descendants(One + "T").FirstOrDefault();
            page.SetAttributeValue("name", title != null ? title.Value : "");
            page.SetAttributeValue("lastModifiedTime", NextTime());
        }

        private static XElement NewNode(string kind, string name, string path)
        {
            return new XElement(One + kind,
                new XAttribute("name", name),
                new XAttribute("nickname", name),
                new XAttribute("ID", NewId()),
                new XAttribute("path", path),
                new XAttribute("lastModifiedTime", NextTime()));
        }

        private static XElement Find(string id)
        {
            return Notebooks.Descendants().FirstOrDefault(e => (string)e.Attribute("ID") == id);
        }

        private static string NewId()
        {
            return "{" + Guid.NewGuid().ToString().ToUpperInvariant() + "}{1}{B0}";
        }

        /// <summary>
        /// Times as OneNote writes them; each later than the one before, so a page changed right
        /// after its creation does not look untouched.
        /// </summary>
        private static string NextTime()
        {
            DateTime now = DateTime.UtcNow;
            _lastTime = now >= _lastTime.AddMilliseconds(1) ? now : _lastTime.AddMilliseconds(1);
            return _lastTime.ToString("yyyy-MM-ddTHH:mm:ss.fffZ");
        }

        private static COMException NotFound(string what)
        {
            // hrObjectDoesNotExist
            return new COMException("The object does not exist: " + what, unchecked((int)0x80042014));
        }
    }
}
