using System.Collections.ObjectModel;

namespace Qualadex.Model
{
    /// <summary>
    /// The drawable content of a session: strokes, foreground content and background content.
    /// </summary>
    public class SimpleWhiteboardModel
    {
        public ObservableCollection<SimpleStrokeModel> Strokes { get; } = new ObservableCollection<SimpleStrokeModel>();

        public ObservableCollection<ContentModel> Content { get; } = new ObservableCollection<ContentModel>();

        public ObservableCollection<ContentModel> BackgroundContent { get; } = new ObservableCollection<ContentModel>();
    }
}
