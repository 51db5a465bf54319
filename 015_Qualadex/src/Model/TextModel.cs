namespace Qualadex.Model
{
    /// <summary>
    /// A text element on the whiteboard (pasted text).
    /// </summary>
    public class TextModel : ContentModel
    {
        private string _text;
        private double _fontSize = 24;

        public string Text
        {
            get { return _text; }
            set { SetProperty(ref _text, value); }
        }

        public double FontSize
        {
            get { return _fontSize; }
            set { SetProperty(ref _fontSize, value); }
        }
    }
}
