namespace Qualadex.Model
{
    /// <summary>
    /// An activated page of the page grid; (0, 0) is the page at the world origin.
    /// </summary>
    public class PageModel : ModelBase
    {
        private int _row;
        private int _column;

        public PageModel()
        {
        }

        public PageModel(int row, int column)
        {
            _row = row;
            _column = column;
        }

        public int Row
        {
            get { return _row; }
            set { SetProperty(ref _row, value); }
        }

        public int Column
        {
            get { return _column; }
            set { SetProperty(ref _column, value); }
        }
    }
}
