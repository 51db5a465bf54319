using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Imaging;
using InterchangeFormat.Common;
using Paper.DataModel;
using Pinboard.DataModel;
using System.Windows.Ink;

namespace Pinboard.Interop.Importer
{
    /// <summary>
    /// What a paste or drop makes: paste handlers add notes and connections to it; it places them on the
    /// board together. PasteSourceApplication names the app the data came from.
    /// </summary>
    public interface IDroppedItem
    {
        string PasteSourceApplication { get; set; }

        void Add(ContentItem item);

        /// <summary>
        /// A note showing a Paper page.
        /// </summary>
        void Add(PageDataModel pageDataModel);

        /// <summary>
        /// Exchanged elements; parents are linked among them.
        /// </summary>
        void Add(IEnumerable<AbstractElement> elements);

        void Add(IEnumerable<Connection> connections);

        /// <summary>
        /// An ink note of the strokes (exchanged at the reference page width) in the colour colorId.
        /// </summary>
        InkItem Add(IEnumerable<Stroke> strokes, int colorId, Point offset = default(Point), bool importanceInvariant = false);

        /// <summary>
        /// An image note of the image at url (a file or an address), with where it came from.
        /// </summary>
        Task<InkItem> AddImage(string url, string source = "");

        InkItem Add(BitmapSource bitmap, string source);

        /// <summary>
        /// A text note; without a size (maxWidth, maxHeight not above 0) it takes the size of its text.
        /// </summary>
        TextItem Add(string content, string fontFamily, double fontSize, double maxWidth = -1, double maxHeight = -1);

        TextItem Add(string content);

        /// <summary>
        /// Lays the added notes out in a grid shaped like the page.
        /// </summary>
        void Arrange();
    }
}
