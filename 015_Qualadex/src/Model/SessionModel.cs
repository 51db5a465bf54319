using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Qualadex.Model
{
    /// <summary>
    /// Everything a session stores: the whiteboard, the activated pages, the page grid, the page
    /// background and the input devices that drew in it.
    /// </summary>
    public class SessionModel : ModelBase
    {
        private string _pageBackgroundUrl;

        public SimpleWhiteboardModel WhiteboardModel { get; } = new SimpleWhiteboardModel();

        public ObservableCollection<PageModel> Pages { get; } = new ObservableCollection<PageModel>();

        public double PageWidth { get; set; } = 1920;

        public double PageHeight { get; set; } = 1080;

        public int HorizontalPages { get; set; } = 9;

        public int VerticalPages { get; set; } = 9;

        /// <summary>
        /// Address of the page background image; null for the standard background.
        /// </summary>
        public string PageBackgroundUrl
        {
            get { return _pageBackgroundUrl; }
            set { SetProperty(ref _pageBackgroundUrl, value); }
        }

        /// <summary>
        /// Ids of the input devices used in this session, each once, in order of first use.
        /// </summary>
        public List<string> InputDevices { get; } = new List<string>();
    }
}
