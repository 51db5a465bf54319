/*
 * Wraps a PageModel so the page grid can read and change a page's row and column; each property
 * passes straight through to the model, and equality and hashing follow the model's current row
 * and column.
 */
using Qualadex.Model;

namespace Qualadex.ViewModel
{
    /// <summary>
    /// A page of the page grid. Two PageVMs are equal when they name the same row and column.
    /// </summary>
    public class PageVM
    {
        public PageVM(int row, int column) : this(new PageModel(row, column))
        {
        }

        public PageVM(PageModel model)
        {
            Model = model;
        }

        public PageModel Model { get; }

        public int Row
        {
            get { return Model.Row; }
            set { Model.Row = value; }
        }

        public int Column
        {
            get { return Model.Column; }
            set { Model.Column = value; }
        }

        public override bool Equals(object obj)
        {
            PageVM other = obj as PageVM;
            return other != null && other.Row == Row && other.Column == Column;
        }

        public override int GetHashCode()
        {
            // Multiplying the row by 397 before the XOR keeps swapped coordinates apart: page
            // (1,0) hashes to 397 and page (0,1) to 1.
            return (Row * 397) ^ Column;
        }

        public override string ToString()
        {
            return "Page[" + Row + "," + Column + "]";
        }
    }
}
