using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows;
using FlowInterop;
using RemoteCollaboration;

namespace Pinboard.DataModel
{
    /// <summary>
    /// A group (stack) of notes. Its own Position and size are the group's frame; Collapsed when the
    /// notes are packed on top of each other (follows the members' IsVisible); PeekScale is the note shown enlarged in a packed group
    /// with its scale; TitleItemGUID the landmark that titles the group. Changes of the member list
    /// (StackCollectionChanged, sender the group) and of the members (StackItemPropertyChanged, sender
    /// the member) are passed on.
    /// </summary>
    [DataContract(IsReference = true)]
    public class ItemStack : ContentItem
    {
        private ContentItemCollection _stack;
        private bool _collapsed;
        private Tuple<Guid, double> _peekScale;
        private Guid _titleItemGuid;

        public ItemStack()
        {
            Stack = new ContentItemCollection();
        }

        public event NotifyCollectionChangedEventHandler StackCollectionChanged;

        public event PropertyChangedEventHandler StackItemPropertyChanged;

        [DataMember]
        public ContentItemCollection Stack
        {
            get { return _stack; }
            private set
            {
                if (_stack != null)
                {
                    _stack.CollectionChanged -= OnStackCollectionChanged;
                    foreach (ContentItem item in _stack)
                    {
                        item.PropertyChanged -= OnStackItemPropertyChanged;
                    }
                }

                _stack = value ?? new ContentItemCollection();
                _stack.CollectionChanged += OnStackCollectionChanged;
                foreach (ContentItem item in _stack)
                {
                    item.PropertyChanged += OnStackItemPropertyChanged;
                }
            }
        }

        [DataMember]
        public bool Collapsed
        {
            get { return _collapsed; }
            set { SetProperty(ref _collapsed, value); }
        }

        [DataMember]
        public Tuple<Guid, double> PeekScale
        {
            get { return _peekScale; }
            set { SetProperty(ref _peekScale, value); }
        }

        [DataMember]
        public Guid TitleItemGUID
        {
            get { return _titleItemGuid; }
            set { SetProperty(ref _titleItemGuid, value); }
        }

        /// <summary>
        /// The area the members take; Rect.Empty for an empty group.
        /// </summary>
        public Rect ChildrenBounds
        {
            get
            {
                if (Stack.Count == 0)
                {
                    return Rect.Empty;
                }

                // Taken from the edges, as Mono's Rect.Empty.Union differs from WPF's.
                double left = Stack.Min(i => i.Bounds.Left), top = Stack.Min(i => i.Bounds.Top);
                double right = Stack.Max(i => i.Bounds.Right), bottom = Stack.Max(i => i.Bounds.Bottom);
                return new Rect(left, top, right - left, bottom - top);
            }
        }

        /// <summary>
        /// A copy of the group without its members (same identity and values).
        /// </summary>
        public ItemStack CloneAsEmptyStack()
        {
            var clone = (ItemStack)Clone();
            clone.ResetStackInternally();
            return clone;
        }

        /// <summary>
        /// Gives the group a new, empty member list without announcing the members' removal; the old
        /// list keeps the members (for adding them again).
        /// </summary>
        public void ResetStackInternally()
        {
            Stack = new ContentItemCollection();
        }

        public override void Update(FlowContentItemDefinition definition, Func<Guid, ContentItem> findItem)
        {
            base.Update(definition, findItem);
            Collapsed = definition.Collapsed;
            TitleItemGUID = string.IsNullOrEmpty(definition.TitleItemId) ? Guid.Empty : definition.TitleItemId.ToGuidFromSchemaIdString();
            PeekScale = string.IsNullOrEmpty(definition.PeekItemId) ? null : Tuple.Create(definition.PeekItemId.ToGuidFromSchemaIdString(), definition.PeekScale);
        }

        protected override FlowContentItemDefinition CreateDefinition()
        {
            return new FlowItemStackDefinition { ItemType = FlowContentItemDefinition.StackType };
        }

        protected override void WriteDefinition(FlowContentItemDefinition definition)
        {
            base.WriteDefinition(definition);
            definition.Collapsed = Collapsed;
            definition.TitleItemId = TitleItemGUID == Guid.Empty ? null : TitleItemGUID.ToSchemaIdString();
            definition.PeekItemId = PeekScale?.Item1.ToSchemaIdString();
            definition.PeekScale = PeekScale?.Item2 ?? 0;
            ((FlowItemStackDefinition)definition).Stack = Stack.Select(item => item.GUID.ToSchemaIdString()).ToList();
        }

        private void OnStackCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (ContentItem item in e.OldItems)
                {
                    item.PropertyChanged -= OnStackItemPropertyChanged;
                }
            }

            if (e.NewItems != null)
            {
                foreach (ContentItem item in e.NewItems)
                {
                    item.PropertyChanged += OnStackItemPropertyChanged;
                }
            }

            StackCollectionChanged?.Invoke(this, e);
        }

        private void OnStackItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Packing hides every member (group menu, pinch); the group is packed while none is shown.
            if (e.PropertyName == nameof(IsVisible))
            {
                Collapsed = Stack.All(item => !item.IsVisible);
            }

            StackItemPropertyChanged?.Invoke(sender, e);
        }
    }
}
