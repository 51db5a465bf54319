/*
 * Keeps the group model's page identifier list in step with the observable Pages collection: the
 * constructor subscribes to its change event, and each add, remove or reset then edits
 * Model.PageNumbers through the pages' identifiers. Label and Color write straight through to the
 * model and raise a property change.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using InputFramework.MultiUserControls.Utilities;
using Paper.DataModel;

namespace Paper.ViewModel
{
    /// <summary>
    /// A group of pages. Pages added to or removed from Pages are added to or removed from the
    /// group model's page list (PageIdentifiers) as well.
    /// </summary>
    public class GroupViewModel : ItemViewModel
    {
        public GroupViewModel(GroupDataModel model)
        {
            Model = model;
            Pages = new ItemObservableCollection<PageViewModel>();
            Pages.CollectionChanged += OnPagesCollectionChanged;
        }

        public GroupDataModel Model { get; }

        public string Label
        {
            get { return Model.Label; }
            set
            {
                Model.Label = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// "#RRGGBB".
        /// </summary>
        public string Color
        {
            get { return Model.Color; }
            set
            {
                Model.Color = value;
                OnPropertyChanged();
            }
        }

        public ItemObservableCollection<PageViewModel> Pages { get; }

        /// <summary>
        /// The group's pages by address and number, in group order.
        /// </summary>
        public IList<PageAddressNumberPair> PageIdentifiers => Model.PageNumbers;

        private void OnPagesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // On a reset the identifier list is emptied and the handler returns, so this event
            // adds no identifiers.
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                Model.PageNumbers.Clear();
                return;
            }

            // Removals run before additions, so on a Replace whose new page has the old page's
            // identifier, that identifier is removed and then added again.
            if (e.OldItems != null)
            {
                foreach (PageViewModel page in e.OldItems)
                {
                    Model.PageNumbers.Remove(page.PageIdentifier);
                }
            }

            if (e.NewItems != null)
            {
                foreach (PageViewModel page in e.NewItems)
                {
                    var identifier = page.PageIdentifier;
                    // The Contains check, under PageAddressNumberPair's equality, keeps the list
                    // from taking a second equal entry.
                    if (!Model.PageNumbers.Contains(identifier))
                    {
                        Model.PageNumbers.Add(identifier);
                    }
                }
            }
        }
    }
}
