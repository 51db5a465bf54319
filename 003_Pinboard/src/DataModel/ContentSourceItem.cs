using System;
using System.Runtime.Serialization;
using FlowInterop;

namespace Pinboard.DataModel
{
    /// <summary>
    /// A note that came from somewhere: Source is the web address or file it was taken from (null for
    /// none); the board's link list lists these notes.
    /// </summary>
    [DataContract(IsReference = true)]
    public abstract class ContentSourceItem : ContentItem
    {
        private string _source;

        [DataMember]
        public string Source
        {
            get { return _source; }
            set { SetProperty(ref _source, value); }
        }

        public override void Update(FlowContentItemDefinition definition, Func<Guid, ContentItem> findItem)
        {
            base.Update(definition, findItem);
            Source = definition.Source;
        }

        protected override void WriteDefinition(FlowContentItemDefinition definition)
        {
            base.WriteDefinition(definition);
            definition.Source = Source;
        }
    }
}
