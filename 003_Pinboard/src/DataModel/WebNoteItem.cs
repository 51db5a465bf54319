/*
 * Holds a web note's title, tags, content and collapsed flag as data-contract members and copies
 * them to and from the collaboration server's FlowContentItemDefinition. Update reads the incoming
 * definition into the properties after the base class has read its own values. CreateDefinition
 * and WriteDefinition build the outgoing definition: they mark it with the web note type and then
 * fill in the same four values.
 */
using System;
using System.Runtime.Serialization;
using FlowInterop;

namespace Pinboard.DataModel
{
    /// <summary>
    /// A web note: a page clipped from the web (Source), with its title, keywords (Tags) and content
    /// (Data, HTML); Collapsed when only the title shows.
    /// </summary>
    [DataContract(IsReference = true)]
    public class WebNoteItem : ContentSourceItem
    {
        private string _title;
        private string _tags;
        private string _data;
        private bool _collapsed;

        [DataMember]
        public string Title
        {
            get { return _title; }
            set { SetProperty(ref _title, value); }
        }

        [DataMember]
        public string Tags
        {
            get { return _tags; }
            set { SetProperty(ref _tags, value); }
        }

        [DataMember]
        public string Data
        {
            get { return _data; }
            set { SetProperty(ref _data, value); }
        }

        [DataMember]
        public bool Collapsed
        {
            get { return _collapsed; }
            set { SetProperty(ref _collapsed, value); }
        }

        public override void Update(FlowContentItemDefinition definition, Func<Guid, ContentItem> findItem)
        {
            // The base class reads its share of the definition first; the four web note values are
            // copied after it.
            base.Update(definition, findItem);
            Title = definition.Title;
            Tags = definition.Tags;
            Data = definition.Data;
            Collapsed = definition.Collapsed;
        }

        protected override FlowContentItemDefinition CreateDefinition()
        {
            // ToModel switches on this type tag, so a definition written here comes back as a
            // WebNoteItem.
            return new FlowContentItemDefinition { ItemType = FlowContentItemDefinition.WebNoteType };
        }

        protected override void WriteDefinition(FlowContentItemDefinition definition)
        {
            // The base class writes its own values before the web note fields are added.
            base.WriteDefinition(definition);
            definition.Title = Title;
            definition.Tags = Tags;
            definition.Data = Data;
            definition.Collapsed = Collapsed;
        }
    }
}
