using System.Runtime.Serialization;
using RemoteCollaboration.CollaborationSchema;

namespace Pinboard.DataModel
{
    /// <summary>
    /// A page of the board's page grid: its column and row ((0, 0) is the page at the board's origin)
    /// and an optional name.
    /// </summary>
    [DataContract(IsReference = true)]
    public class PageModel : DataModelBase
    {
        public PageModel(int column, int row, string name)
        {
            Column = column;
            Row = row;
            Name = name;
        }

        [DataMember]
        public int Column { get; private set; }

        [DataMember]
        public int Row { get; private set; }

        [DataMember]
        public string Name { get; private set; }

        /// <summary>
        /// The page as the collaboration server keeps the shown page (follow-me).
        /// </summary>
        public override ModelDefinition ToDefinition()
        {
            return new PageDefinition { Id = PageDefinition.CurrentPageId, Column = Column, Row = Row, Name = Name };
        }

        public override bool Equals(object obj)
        {
            return obj is PageModel other && other.Column == Column && other.Row == Row;
        }

        public override int GetHashCode()
        {
            return (Column * 397) ^ Row;
        }
    }
}
