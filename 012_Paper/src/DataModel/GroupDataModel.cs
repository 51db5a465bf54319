using System.Collections.Generic;
using ProtoBuf;

namespace Paper.DataModel
{
    /// <summary>
    /// A group of pages shown together: a label, a colour ("#RRGGBB") and its pages by address and
    /// number, in group order.
    /// </summary>
    [ProtoContract]
    public class GroupDataModel
    {
        [ProtoMember(1)]
        public string Label { get; set; }

        [ProtoMember(2)]
        public string Color { get; set; }

        [ProtoMember(3)]
        public List<PageAddressNumberPair> PageNumbers { get; set; } = new List<PageAddressNumberPair>();
    }
}
