/*
 * Groups content items under one reaction string with a visibility flag, and raises change
 * notifications through BindableObject when Items, Reaction or IsVisible is set.
 */
using System.Collections.ObjectModel;
using System.Linq;
using InputFramework.MultiUserControls.Utilities;
using Pinboard.DataModel;

namespace Pinboard.AppMenu.Utilities
{
    public class ReactionCollection : BindableObject
    {
        public string _reaction;
        private ObservableCollection<ContentItem> _items;
        private bool _isVisible;

        public ReactionCollection()
        {
            _items = new ObservableCollection<ContentItem>();
        }

        public ObservableCollection<ContentItem> Items
        {
            get => _items;
            set
            {
                _items = value;
                OnPropertyChanged(nameof(Items));
            }
        }

        /// <summary>
        /// Summed on each read across all items. For two items holding 2 and 1 reactions whose
        /// Content equals Reaction, Count is 3. Changes to Items or to their reactions raise no
        /// notification for Count.
        /// </summary>
        public int Count => Items.Aggregate(0,
            (acc, item) =>
                acc + item.Reactions.Where(reaction => reaction.Content == Reaction).Count());

        public string Reaction
        {
            get => _reaction;
            set
            {
                _reaction = value;
                OnPropertyChanged(nameof(Reaction));
            }
        }

        public bool IsVisible
        {
            get => _isVisible;
            set
            {
                _isVisible = value;
                OnPropertyChanged(nameof(IsVisible));
            }
        }
    }
}
