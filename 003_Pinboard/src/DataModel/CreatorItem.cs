using System.Runtime.Serialization;
using FlowInterop;

namespace Pinboard.DataModel
{
    /// <summary>
    /// A note that makes new notes: Source names what it creates.
    /// </summary>
    [DataContract(IsReference = true)]
    public class CreatorItem : ContentSourceItem
    {
        public CreatorItem(string source)
        {
            Source = source;
        }

        protected override FlowContentItemDefinition CreateDefinition()
        {
            return new FlowContentItemDefinition { ItemType = FlowContentItemDefinition.CreatorType };
        }
    }
}
