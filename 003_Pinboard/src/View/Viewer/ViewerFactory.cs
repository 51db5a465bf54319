using System;
using Pinboard.DataModel;

namespace Pinboard.View.Viewer
{
    /// <summary>
    /// Makes the viewer for an item by its kind: ink (and image) items get an InkViewer, text
    /// items a TextViewer, web notes a CollapsibleWebViewer.
    /// </summary>
    public class ViewerFactory
    {
        public MetaViewer CreateItemViewer(ContentItem item, bool initializeForPrinting, bool isBackgroundViewer)
        {
            switch (item)
            {
                case InkItem inkItem:
                    return new InkViewer(inkItem, initializeForPrinting, isBackgroundViewer);
                case TextItem textItem:
                    return new TextViewer(textItem, initializeForPrinting, isBackgroundViewer);
                case WebNoteItem webNoteItem:
                    return new CollapsibleWebViewer(webNoteItem);
                default:
                    throw new ArgumentException($"There is no viewer for items of type {item?.GetType().Name}", nameof(item));
            }
        }
    }
}
