using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using ProtoBuf;

namespace Paper.DataModel
{
    /// <summary>
    /// A Paper document: its pages, their groups and the ids of pages dropped onto a board
    /// (Pinboard). Saved as protobuf by the document DAO; old files name this type
    /// "SessionDataModel".
    /// </summary>
    [ProtoContract]
    public class DocumentDataModel
    {
        [ProtoMember(1)]
        public string Filename { get; set; }

        [ProtoMember(2)]
        public List<GroupDataModel> Groups { get; set; } = new List<GroupDataModel>();

        [ProtoMember(3)]
        public ObservableCollection<PageDataModel> Pages { get; set; } = new ObservableCollection<PageDataModel>();

        [ProtoMember(4)]
        public ObservableCollection<Guid> DroppedPages { get; set; } = new ObservableCollection<Guid>();

        /// <summary>
        /// Whether the document's owner saves it on its own from time to time.
        /// </summary>
        public bool IsAutosaveEnabled { get; set; } = true;
    }
}
