using Pinboard.DataModel;

namespace Pinboard.View
{
    /// <summary>
    /// A viewer of an item that was made from a source (e.g. a web page), which it keeps.
    /// </summary>
    public class MetaSourceViewer : MetaViewer
    {
        /// <summary>
        /// The XAML compiler needs a public default constructor on the base of a named XAML root.
        /// </summary>
        public MetaSourceViewer()
        {
        }

        protected MetaSourceViewer(ContentItem item, string source)
            : base(item)
        {
            Source = source;
        }

        public string Source { get; }

        public bool HasSource => !string.IsNullOrWhiteSpace(Source);
    }
}
